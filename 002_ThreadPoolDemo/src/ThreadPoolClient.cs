namespace ThreadPoolDemo
{
    using System;
    using System.Threading;
    using System.Windows.Forms;
    using System.Diagnostics;
    using System.Drawing;

    public class ThreadPoolClient : Form
    {
        private Button queueButton;

        public ThreadPoolClient()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A callback method that traces the ID of the calling thread. Executed by the thread pool.
        /// </summary>
        private void ThreadPoolCallback(Object state)
        {
            Thread thread = Thread.CurrentThread;
            // The assert exists only in debug builds, so release runs log without this check.
            Debug.Assert(thread.IsThreadPoolThread);

            int id = thread.GetHashCode();
            Trace.WriteLine("Called on thread with ID :" + id.ToString());
        }

        // Initialize the form
        private void InitializeComponent()
        {
            this.queueButton = new Button();
            this.SuspendLayout();

            //
            // queueButton
            //
            queueButton.Location = new Point(80, 40);
            queueButton.Name = "queueButton";
            queueButton.Size = new Size(112, 23);
            queueButton.TabIndex = 0;
            queueButton.Text = "Queue Request";
            queueButton.Click += new EventHandler(this.OnQueue);

            //
            // ThreadPoolClient
            //
            AutoScaleBaseSize = new Size(5, 13);
            ClientSize = new Size(272, 109);
            this.Controls.AddRange(new Control[] { queueButton });
            Name = "ThreadPoolClient";
            Text = "Thread Pool Demo";
            this.ResumeLayout(false);
        }

        // The main entry point for the application.
        [STAThread]
        static void Main()
        {
            Application.Run(new ThreadPoolClient());
        }

        // A test method to show that ThreadPool can be passed multiple 
        // delegates pointing to the same method 
        private void OnQueue(Object sender, EventArgs e)
        {
            WaitCallback callback = 
                new WaitCallback(this.ThreadPoolCallback);

            // Combining makes one multicast delegate, so the single queued work item calls both
            // targets in turn on the same worker thread; each click logs one ID twice.
            callback += new WaitCallback(this.ThreadPoolCallback);

            // queue the combined delegate to the thread pool
            ThreadPool.QueueUserWorkItem(callback);
        }
    }
}
