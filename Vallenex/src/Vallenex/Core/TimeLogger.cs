/*
 * Measures the wall-clock time from construction to the first Dispose or Close. If an operation
 * name is set and the elapsed time reaches the threshold, it posts one log entry through
 * LogManager. A thread-static counter records nesting depth: each constructor adds one and the
 * first Dispose removes it, so the logged level shows how deeply timed operations are nested on
 * that thread. The intended use is inside a using block around the timed work.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using Bratatra.Framework.Core.Log.Interface;

namespace Vallenex.Core
{
    public class TimeLogger : IDisposable
    {
        /// <summary>
        /// There is one counter per thread, so timers on different threads do not affect each
        /// other's reported level.
        /// </summary>
        [ThreadStatic]
        private static int _level;
        private readonly DateTime startTime;
        private object _lock = new object();

        private string _operationName;
        private bool _disposed = false;

        private readonly int _logThresholdInMilliseconds;
        private readonly LogMode _mode;


        /// <summary>
        /// The default threshold of 0 logs every named operation, however short.
        /// </summary>
        public TimeLogger(int pLogThresholdInMilliseconds = 0)
        {
            _level++;
            _logThresholdInMilliseconds = pLogThresholdInMilliseconds;
            startTime = DateTime.UtcNow;
        }

        public TimeLogger(string pOperationName, int pLogThresholdInMilliseconds = 0)
            : this(pLogThresholdInMilliseconds)
        {
            if (string.IsNullOrEmpty(pOperationName))
            {
                throw new ArgumentNullException("pOperationName", "Invalid operation name");
            }

            _operationName = pOperationName;
        }

        /// <summary>
        /// The threshold is left at 0 here, so every named operation is logged at disposal.
        /// </summary>
        public TimeLogger(string pOperationName, LogMode pMode)
            : this(pOperationName)
        {
            _mode = pMode;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                // Repeated Dispose or Close calls return here, so the entry is logged and the
                // level is decremented only once.
                if(_disposed) 
                    return;

                try
                {
                    OutputTimeLog();
                }
                finally
                {
                    // This runs in finally, so the depth is restored even if logging throws.
                    _level--;
                    _disposed = true;
                }
            }
        }

        private void OutputTimeLog()
        {
            // A logger without a name still counts toward the nesting depth but logs nothing;
            // setting OperationName later turns logging back on.
            if (_operationName == null)
                return;

            try
            {
                DateTime endTime = DateTime.UtcNow;

                // Calculate the amount of time elapsed
                TimeSpan operationDuration = endTime.Subtract(startTime);
                // With a threshold of 100 ms, a 250 ms operation is logged and an 80 ms one is
                // not.
                if (operationDuration.TotalMilliseconds >= _logThresholdInMilliseconds)
                {
                    // The placeholders are out of order on purpose, so a message reads like "2 -
                    // Elapsed : 00:00:00.2500000 - LoadMail". PerformanceMonitor mode logs at
                    // Performance severity; every other mode logs at Information.
                    LogManager.This.PostLog(this, "Time Log", _mode == LogMode.PerformanceMonitor ? LogSeverityType.Performance : LogSeverityType.Information,
                                           string.Format("{0} - Elapsed : {2} - {1}", _level, _operationName,
                                                         operationDuration.ToString()));
                }
            }
            catch
            {
                // ignored
            }
        }

        public void Close()
        {
            Dispose();
        }

        public string OperationName
        {
            get { return _operationName; }
            set { _operationName = value; }
        }
    }
}
