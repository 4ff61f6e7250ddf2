using System;
using System.Threading;

namespace Vallenex.Core
{
    /// <summary>
    /// Extension for allowing actions to be queued to the ThreadPool.
    /// </summary>
    public static class ThreadPoolExt
    {
        /// <summary>
        /// The lambda captures the action, so the null state object goes unused.
        /// </summary>
        public static void Queue(Action action)
        {
            ThreadPool.QueueUserWorkItem(s=>action(),null);
        }
    }
}
