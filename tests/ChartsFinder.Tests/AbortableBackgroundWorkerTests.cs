/*
 * Checks that Abort stops a DoWork handler that would otherwise loop forever, and that
 * RunWorkerCompleted still fires, reported as cancelled with no error.
 */
using System.ComponentModel;
using System.Threading;
using ChartsFinder.Utils;
using Xunit;

namespace ChartsFinder.Tests
{
    public class AbortableBackgroundWorkerTests
    {
        [Fact]
        public void AbortEndsARunningDoWorkAndReportsItCancelled()
        {
            var started = new ManualResetEventSlim();
            var completed = new ManualResetEventSlim();
            RunWorkerCompletedEventArgs result = null;
            var worker = new AbortableBackgroundWorker();
            worker.DoWork += (s, e) => { started.Set(); while (true) Thread.Sleep(10); };
            worker.RunWorkerCompleted += (s, e) => { result = e; completed.Set(); };

            worker.RunWorkerAsync();
            // Waiting on started makes sure Abort hits a running handler, because Abort does
            // nothing while no DoWork thread is recorded.
            Assert.True(started.Wait(5000));
            worker.Abort();

            // The five-second waits make a hang fail the test instead of blocking it.
            Assert.True(completed.Wait(5000));
            Assert.True(result.Cancelled);
            Assert.Null(result.Error);
        }
    }
}
