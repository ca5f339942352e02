/*
 * Hands work items straight to the framework's thread pool and returns whatever
 * ThreadPool.QueueUserWorkItem reports about queuing them.
 */
using System.Threading;

namespace ePerformance.Library
{
    /// <summary>
    /// Queues work on the framework's thread pool.
    /// </summary>
    public class ManagedThreadPool
    {
        public static bool QueueUserWorkItem(WaitCallback callback)
        {
            return ThreadPool.QueueUserWorkItem(callback);
        }

        /// <summary>
        /// The callback receives state as its argument when it runs; the overload without state
        /// gives it null.
        /// </summary>
        public static bool QueueUserWorkItem(WaitCallback callback, object state)
        {
            return ThreadPool.QueueUserWorkItem(callback, state);
        }
    }
}
