using System;
using System.Threading.Tasks;

namespace BRASATEC.Application
{
    /// <summary>
    /// Runs queued work in the background, one item at a time, in the order it was queued.
    /// </summary>
    public class TaskQueue
    {
        private readonly object queuelock = new object();
        private Task last = Task.FromResult(0);

        /// <summary>
        /// Queues work that starts once all earlier work has finished.
        /// </summary>
        public Task Enqueue<T>(Func<Task<T>> work)
        {
            lock (queuelock)
            {
                Task<T> next = last.ContinueWith(t => work(), TaskScheduler.Default).Unwrap();
                last = next;
                return next;
            }
        }
    }
}
