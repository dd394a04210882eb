using System;
using System.Diagnostics;

namespace BRASATEC.Application
{
    /// <summary>
    /// Times a block of work and writes the elapsed time to the trace listeners. The time is
    /// written by Finish, or on Dispose when Finish was not called and finishOnDispose is true.
    /// </summary>
    public class TraceTimer : IDisposable
    {
        private readonly string label;
        private readonly Stopwatch watch = Stopwatch.StartNew();
        private bool finished;

        public TraceTimer(string label, bool finishOnDispose = true)
        {
            this.label = label;
            finished = !finishOnDispose;
        }

        /// <summary>
        /// Stops the timer and writes the elapsed time. With restart, the timer then starts
        /// timing again from zero.
        /// </summary>
        public void Finish(bool restart = false)
        {
            watch.Stop();
            Trace.WriteLine($"{label}: {watch.Elapsed.TotalMilliseconds:F0} ms");
            finished = !restart;
            if (restart)
            {
                watch.Restart();
            }
        }

        public void Dispose()
        {
            if (!finished)
            {
                Finish(false);
            }
        }
    }
}
