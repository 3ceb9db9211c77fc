/*
 * Checks that clicking the form's queue button runs work on a thread other than the test's. A
 * trace listener collects written lines, and the test reads the first two lines carrying the
 * thread-ID prefix, expecting both to hold one ID.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using ThreadPoolDemo;
using Xunit;

public class ThreadPoolClientTests
{
    private const string Prefix = "Called on thread with ID :";

    private class LineListener : TraceListener
    {
        public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
        public override void Write(string message) { }
        /// <summary>
        /// Only complete lines are queued, so the test can wait on each traced line with a timeout.
        /// </summary>
        public override void WriteLine(string message) { Lines.Add(message); }
    }

    [Fact]
    public void QueueRequestTracesOnePoolThreadIdTwice()
    {
        var listener = new LineListener();
        Trace.Listeners.Add(listener);
        try
        {
            using (var form = new ThreadPoolClient())
            {
                form.Show();
                ((Button)form.Controls["queueButton"]).PerformClick();

                var ids = new string[2];
                for (int n = 0; n < 2; n++)
                {
                    string line;
                    do
                        Assert.True(listener.Lines.TryTake(out line, TimeSpan.FromSeconds(10)), "no trace line");
                    while (!line.StartsWith(Prefix));
                    ids[n] = line.Substring(Prefix.Length);
                }
                Assert.Equal(ids[0], ids[1]);
                Assert.NotEqual(Thread.CurrentThread.GetHashCode().ToString(), ids[0]);
            }
        }
        finally
        {
            // Trace.Listeners is process-wide, so the listener is removed even when an assertion
            // fails.
            Trace.Listeners.Remove(listener);
        }
    }
}
