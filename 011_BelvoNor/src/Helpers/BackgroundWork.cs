using System;
using System.Threading;
using Bratatra.Framework.Core.Log.Interface;

namespace BelvoNor.Helpers
{
    /// <summary>
    /// The background jobs of the add-in; each job holds a Notifier until it ends.
    /// </summary>
    public class BackgroundWork
    {
        public BackgroundWork(SynchronizationContext context)
        {
        }

        public Notifier StartWork(string name, string category)
        {
            return new Notifier(name);
        }

        /// <summary>
        /// Disposing it ends the job; a second Dispose does nothing.
        /// </summary>
        public class Notifier : IDisposable
        {
            private readonly DateTime _started = DateTime.UtcNow;
            private int _disposed;

            internal Notifier(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }

            public void Dispose()
            {
                if (Interlocked.Exchange(ref _disposed, 1) != 0)
                    return;
                LogManager.Log(LogSeverityType.Debug, "Background work \"{0}\" done in {1}", Name, DateTime.UtcNow - _started);
            }
        }
    }
}
