using System;
using System.Threading;
using Bratatra.Framework.Core.Log.Interface;

namespace BelvoNor.Helpers
{
    /// <summary>
    /// Counts the background jobs running for the add-in; each job holds a Notifier until it ends.
    /// </summary>
    public class BackgroundWork
    {
        private readonly SynchronizationContext _context;
        private int _count;

        public BackgroundWork(SynchronizationContext context)
        {
            _context = context;
        }

        public int Count
        {
            get { return _count; }
        }

        public Notifier StartWork(string name, string category)
        {
            Interlocked.Increment(ref _count);
            return new Notifier(this, name, category);
        }

        /// <summary>
        /// Disposing it ends the job; a second Dispose does nothing.
        /// </summary>
        public class Notifier : IDisposable
        {
            private readonly BackgroundWork _owner;
            private readonly DateTime _started = DateTime.UtcNow;
            private int _disposed;

            internal Notifier(BackgroundWork owner, string name, string category)
            {
                _owner = owner;
                Name = name;
                Category = category;
            }

            public string Name { get; private set; }
            public string Category { get; private set; }

            public void Dispose()
            {
                if (Interlocked.Exchange(ref _disposed, 1) != 0)
                    return;
                Interlocked.Decrement(ref _owner._count);
                LogManager.Log(LogSeverityType.Debug, "Background work \"{0}\" done in {1}", Name, DateTime.UtcNow - _started);
            }
        }
    }
}
