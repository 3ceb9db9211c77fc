/*
 * Tests the MultiRotator control by rendering real ASP.NET pages in a separate application domain.
 * The first render builds a temporary site holding the needed assemblies and an items file, then
 * starts PageHost there. Each test writes its own .aspx page containing one control with chosen
 * attributes and reads back the trimmed HTML through PageHost's cross-domain proxy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using MultiRotatorControl;
using Xunit;

// Runs in the ASP.NET application domain and renders one page of the site there.
public class PageHost : MarshalByRefObject
{
    /// <summary>
    /// Called from the test domain through a proxy, since PageHost derives from MarshalByRefObject;
    /// trimming drops the newline left after the control tag, so the result is just the control's
    /// HTML.
    /// </summary>
    public string Get(string page)
    {
        var writer = new StringWriter();
        HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, "", writer));
        return writer.ToString().Trim();
    }
}

public class MultiRotatorTests
{
    private const string Items =
        "<Items>" +
        "<Item><ImageURL>a.png</ImageURL><AlternateText>A</AlternateText><NavigateURL>/a</NavigateURL><Keyword>x</Keyword></Item>" +
        "<Item><ImageURL>b.png</ImageURL><AlternateText>B</AlternateText><NavigateURL>/b</NavigateURL><Keyword>x</Keyword></Item>" +
        "<Item><ImageURL>c.png</ImageURL><AlternateText>C</AlternateText><NavigateURL>/c</NavigateURL><Keyword>x</Keyword></Item>" +
        "<Item><ImageURL>d.png</ImageURL><AlternateText>D</AlternateText><NavigateURL>/d</NavigateURL><Keyword>x</Keyword></Item>" +
        "<Item><ImageURL>q.png</ImageURL><AlternateText>Q</AlternateText><NavigateURL>/q</NavigateURL><Keyword>o'clock</Keyword></Item>" +
        "</Items>";

    private const string Q = "<a href=\"/q\"><img src=\"q.png\" alt=\"Q\" border=\"0\"></a>";

    /// <summary>
    /// The process ID in the folder name keeps concurrent test processes from sharing one site.
    /// </summary>
    private static readonly string Site = Path.Combine(Path.GetTempPath(), "MultiRotatorSite" + Process.GetCurrentProcess().Id);

    private static readonly Lazy<PageHost> Host = new Lazy<PageHost>(() =>
    {
        // The new domain loads PageHost and the control from the site's bin folder, so both
        // assemblies are copied there before the host is created.
        Directory.CreateDirectory(Path.Combine(Site, "bin"));
        foreach (var assembly in new[] { typeof(PageHost).Assembly, typeof(MultiRotator).Assembly })
            File.Copy(assembly.Location, Path.Combine(Site, "bin", Path.GetFileName(assembly.Location)), true);
        File.WriteAllText(Path.Combine(Site, "items.xml"), Items);
        return (PageHost)ApplicationHost.CreateApplicationHost(typeof(PageHost), "/", Site);
    });

    // Renders a page holding one MultiRotator with the given attributes; returns the control's HTML.
    private static string Render(string name, string attributes)
    {
        // Reading Host.Value first ensures the site folder exists before the page file is written
        // into it.
        var host = Host.Value;
        File.WriteAllText(Path.Combine(Site, name + ".aspx"),
            "<%@ Page Language=\"C#\" %>\n" +
            "<%@ Register TagPrefix=\"mr\" Namespace=\"MultiRotatorControl\" Assembly=\"MultiRotatorControl\" %>\n" +
            "<mr:MultiRotator runat=\"server\" " + attributes + " />\n");
        // Each test passes a distinct page name, so no test overwrites a page another test is
        // still using.
        return host.Get(name + ".aspx");
    }

    [Fact]
    public void RotateRendersDistinctRandomItemsCappedAtTheRows()
    {
        var names = new[] { "a", "b", "c", "d", "q" };
        Func<string, string> image = k => "<img src=\"" + k + ".png\" alt=\"" + k.ToUpper() + "\" border=\"0\">";

        // With only a data source, the test expects four items joined by "<br />", all distinct
        // and each a linked image from the file.
        var four = Render("Rotate", "DataSource=\"items.xml\"").Split(new[] { "<br />" }, StringSplitOptions.None);
        Assert.Equal(4, four.Length);
        Assert.Equal(4, four.Distinct().Count());
        Assert.Subset(names.Select(k => "<a href=\"/" + k + "\">" + image(k) + "</a>").ToHashSet(), four.ToHashSet());

        // Asking for 9 of the 5 rows yields all 5 unlinked images; sorting removes the random
        // order, giving a, b, c, d, q.
        var capped = Render("RotateCapped", "DataSource=\"items.xml\" NumberOfItems=\"9\" ImageLink=\"false\" Separator=\"|\"").Split('|');
        Assert.Equal(names.Select(image), capped.OrderBy(s => s));
    }

    [Fact]
    public void FilterKeepsMatchingRowsOnly()
    {
        // The value contains an apostrophe and matches only the q row's keyword, so only Q
        // renders.
        Assert.Equal(Q, Render("Filter", "DataSource=\"items.xml\" FilterValue=\"o'clock\""));
        // No matching row renders an empty string.
        Assert.Equal("", Render("FilterNone", "DataSource=\"items.xml\" FilterValue=\"none\""));
    }

    /// <summary>
    /// Top and Bottom put "&lt;br /&gt;" between the caption link and the image; Left and Right put
    /// nothing between them.
    /// </summary>
    [Theory]
    [InlineData("Top", "<a href=\"/q\">Q</a><br />" + Q)]
    [InlineData("Left", "<a href=\"/q\">Q</a>" + Q)]
    [InlineData("Bottom", Q + "<br /><a href=\"/q\">Q</a>")]
    [InlineData("Right", Q + "<a href=\"/q\">Q</a>")]
    public void CaptionsGoWhereCaptionPositionSays(string position, string expected)
    {
        Assert.Equal(expected, Render("Caption" + position,
            "DataSource=\"items.xml\" FilterValue=\"o'clock\" ShowCaptions=\"true\" CaptionPosition=\"" + position + "\""));
    }

    [Fact]
    public void TrailingSeparatorFollowsTheLastItem()
    {
        // The separator is written even after a single, last item.
        Assert.Equal(Q + "|", Render("Trailing",
            "DataSource=\"items.xml\" FilterValue=\"o'clock\" Separator=\"|\" TrailingSeparator=\"true\""));
    }

    [Fact]
    public void CachedDataSetIsDroppedWhenTheFileChanges()
    {
        var host = Host.Value;
        string file = Path.Combine(Site, "cache.xml");
        // Renaming the keyword gives this file contents that differ from items.xml, and only the q
        // row matches "old".
        string items = Items.Replace("o'clock", "old");
        File.WriteAllText(file, items);
        string attributes = "DataSource=\"cache.xml\" FilterValue=\"old\" ImageLink=\"false\"";
        Assert.Equal("<img src=\"q.png\" alt=\"Q\" border=\"0\">", Render("Cache", attributes));

        // The page is requested again without being rewritten, so new output can only come from
        // the changed data file.
        File.WriteAllText(file, items.Replace("q.png", "new.png"));
        var watch = Stopwatch.StartNew();
        string html;
        // Polls every 100 ms for up to 20 seconds, because the test expects the change to show up
        // only some time after the write.
        while ((html = host.Get("Cache.aspx")).Contains("q.png") && watch.Elapsed < TimeSpan.FromSeconds(20))
            System.Threading.Thread.Sleep(100);
        Assert.Equal("<img src=\"new.png\" alt=\"Q\" border=\"0\">", html);
    }

    [Fact]
    public void NumberOfItemsBelowOneThrows()
    {
        // Zero is rejected by the setter itself, with no page involved.
        Assert.Throws<ArgumentException>(() => new MultiRotator().NumberOfItems = 0);
    }
}
