/*
 * Renders a random selection of image entries read from an XML file under the application's
 * physical root, optionally narrowed to rows where one column has a given value. Render loads the
 * file into a DataSet once and keeps it in the ASP.NET cache until the file changes, then works on
 * a private copy. Each chosen row is written through BuildImage and BuildCaption, and either one
 * can wrap its markup with WrapLink. The column names these methods read come from the
 * Data-category properties.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Caching;


namespace MultiRotatorControl
{
    [ToolboxData("<{0}:MultiRotator runat=server></{0}:MultiRotator>"),
    DefaultProperty("DataSource")]
    public class MultiRotator : WebControl {

        private bool _showCaptions;
        private CaptionPosition _captionPosition;
        private string _dataSource;
        private string _filterField;
        private string _filterValue;
        private int _numberOfItems;
        private string _separator;
        private bool _trailingSeparator;
        private bool _imageLink;
        private bool _captionLink;
        private string _imageField;
        private string _imageAltField;
        private string _linkField;

        /// <summary>
        /// The defaults name the columns that the Build methods read, show four items one per line,
        /// and link both the image and the caption.
        /// </summary>
        public MultiRotator() {
            _showCaptions = false;
            _captionPosition = CaptionPosition.Bottom;
            _dataSource = "";
            _filterField = "Keyword";
            _filterValue = "";
            _numberOfItems = 4;
            _separator = "<br />";
            _trailingSeparator = false;
            _imageLink = true;
            _captionLink = true;
            _imageField = "ImageURL";
            _imageAltField = "AlternateText";
            _linkField = "NavigateURL";
        }

        [Bindable(false),
        Category("Appearance")]
        public bool ShowCaptions {
            get { return _showCaptions; }
            set { _showCaptions = value; }
        }

        [Bindable(false),
        Category("Appearance")]
        public CaptionPosition CaptionPosition {
            get { return _captionPosition; }
            set { _captionPosition = value; }
        }
        
        [Bindable(false),
        Category("Data")]
        public string DataSource {
            get { return _dataSource; }
            set { _dataSource = value; }
        }

        [Bindable(true),
        Category("Data")]
        public string FilterField {
            get { return _filterField; }
            set { _filterField = value; }
        }

        [Bindable(false),
        Category("Data")]
        public string FilterValue {
            get { return _filterValue; }
            set { _filterValue = value; }
        }

        [Bindable(false),
        Category("Appearance")]
        public int NumberOfItems {
            get { return _numberOfItems; }
            // Zero or a negative count is rejected, so the requested count is at least one; Render
            // may still show fewer items when fewer rows match.
            set {
                if (value > 0) 
                    _numberOfItems = value; 
                else 
                    throw new ArgumentException("NumberOfItems must be greater than 0");
            }
        }

        [Bindable(false),
        Category("Appearance")]
        public string Separator {
            get { return _separator; }
            set {_separator = value;}
        }
        
        [Bindable(false),
        Category("Appearance")]
        public bool TrailingSeparator {
            get { return _trailingSeparator; }
            set { _trailingSeparator = value; }
        }

        [Bindable(false),
        Category("Appearance")]
        public bool ImageLink {
            get { return _imageLink; }
            set { _imageLink = value; }
        }

        [Bindable(false),
        Category("Appearance")]
        public bool CaptionLink {
            get { return _captionLink; }
            set { _captionLink = value; }
        }

        [Bindable(false), 
        Category("Data")]
        public string ImageField {
            get { return _imageField; }
            set { _imageField = value; }
        }

        [Bindable(false), 
        Category("Data")]
        public string ImageAltField {
            get { return _imageAltField; }
            set { _imageAltField = value; }
        }

        [Bindable(false), 
        Category("Data")]
        public string LinkField {
            get { return _linkField; }
            set { _linkField = value; }
        }

        protected override void Render(HtmlTextWriter output) {

            Cache c = HttpContext.Current.Cache;
            // The cache key joins a fixed prefix with the DataSource path, so each file gets its
            // own cached DataSet, shared by every control instance that uses that file.
            DataSet ds = (DataSet) c["MultiRotator" + DataSource];
            if (ds==null) {
                ds = new DataSet();
                ds.ReadXml(HttpContext.Current.Request.PhysicalApplicationPath + DataSource, XmlReadMode.InferSchema);
                // A copy goes into the cache. The file dependency removes the entry when the XML
                // file changes, so the file is read again on the next render.
                c.Insert("MultiRotator" + DataSource, ds.Copy(), new CacheDependency(HttpContext.Current.Request.PhysicalApplicationPath + DataSource));
            } else {
                // Rows are deleted below as they are shown, so each render works on its own copy
                // and the cached DataSet keeps all of its rows.
                ds = ds.Copy();
            }
            DataView dv = ds.Tables[0].DefaultView;
           // A filter is applied only when both the field and the value are non-empty. Quotes in
           // the value are doubled, so the value O'Brien gives the filter Keyword='O''Brien'.
           if ((FilterField.Length > 0) & (FilterValue.Length > 0))
                dv.RowFilter = FilterField + "='" + FilterValue.Replace("'", "''") + "'";
            int loopcount = NumberOfItems;
            // Asking for more items than there are matching rows shows each matching row once; for
            // example, 4 requested with 2 matches gives 2 items.
            if (loopcount > dv.Count) loopcount = dv.Count;
            Random rnd = new Random();
            for (int x = 0; x < loopcount; x++) {
                // Next(dv.Count) picks an index from 0 up to one less than the number of rows
                // still in the view.
                int i = rnd.Next(dv.Count);
                DataRowView drv = dv[i];
                // Top puts a line break between the caption and the image, and Left writes the
                // caption directly before the image; Bottom and Right do the same after the image.
                if (ShowCaptions)
                    if (CaptionPosition.Top == CaptionPosition)
                        output.Write(this.BuildCaption(drv) + "<br />");
                    else if (CaptionPosition.Left == CaptionPosition)
                        output.Write(this.BuildCaption(drv));
                output.Write(this.BuildImage(drv));
                if (ShowCaptions)
                    if (CaptionPosition.Bottom == CaptionPosition)
                        output.Write("<br />" + this.BuildCaption(drv));
                    else if (CaptionPosition.Right == CaptionPosition)
                        output.Write(this.BuildCaption(drv));
                // The separator goes between items, and after the last item only when
                // TrailingSeparator is set; with 3 items and no trailing flag it is written twice.
                if ((x + 1) < loopcount || TrailingSeparator) output.Write(Separator);
                // Deleting the shown row removes it from the default view, which lists only
                // current rows. The next pick therefore cannot repeat it, and dv.Count drops by
                // one.
                drv.Delete();
            }

        }

        private string BuildCaption(DataRowView drv) {
            // The caption text comes from the alternate-text column, the same value used for the
            // image's alt attribute.
            string s = drv[ImageAltField].ToString();
            if (CaptionLink)
                s = WrapLink(drv, s);
            return s;
        }
        
        private string BuildImage(DataRowView drv) {
            // Column values are inserted into the markup as they stand.
            string s = "<img src=\"" + drv[ImageField].ToString() + "\" alt=\"" + drv[ImageAltField].ToString() + "\" border=\"0\">";
            if (ImageLink)
                s = WrapLink(drv, s);
            return s;
        }

        private string WrapLink(DataRowView drv, string output) {
            // Image and caption links both point to the same row's LinkField value.
            return "<a href=\"" + drv[LinkField].ToString() + "\">" + output + "</a>";
        }
    }

}
