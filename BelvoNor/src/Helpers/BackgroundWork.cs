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
        /// Disposing it ends the job.
        /// </summary>
        public class Notifier : IDisposable
        {
            private readonly DateTime _started = DateTime.UtcNow;
            private readonly string _name;

            internal Notifier(string name)
            {
                _name = name;
            }

            public void Dispose()
            {
                LogManager.Log(LogSeverityType.Debug, "Background work \"{0}\" done in {1}", _name, DateTime.UtcNow - _started);
            }
        }
    }
}
