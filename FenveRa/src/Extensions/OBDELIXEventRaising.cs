/*
 * Two counters shared across the process track nested lock scopes, and OBDELIXEventRaising takes
 * and releases them around the raising of one event. Its constructor opens a log indent and calls
 * Lock on each guard selected in the options. Dispose closes the indent and calls UnLock on those
 * same guards, so a using block around the raise keeps the counts balanced.
 */
using System;

namespace FenveRa.Extensions
{
    class RegionStateGuard
    {
        /// <summary>
        /// Created once at type initialisation; every caller counts against this single instance.
        /// </summary>
        static RegionStateGuard instance = new RegionStateGuard();

        public static RegionStateGuard Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Counts nest: two Lock calls and one UnLock still leave IsLock true, so every Lock needs
        /// its own UnLock.
        /// </summary>
        public void Lock()
        {
            lockCount++;
        }

        public void UnLock()
        {
            lockCount--;
        }

        public bool IsLock
        {
            get { return lockCount > 0; }
        }

        int lockCount = 0;
    }

    /// <summary>
    /// Same counting pattern as RegionStateGuard, but with a separate counter, so the two kinds of
    /// lock do not affect each other.
    /// </summary>
    class RefreshInspectorTabStateGuard
    {
        static RefreshInspectorTabStateGuard instance = new RefreshInspectorTabStateGuard();

        public static RefreshInspectorTabStateGuard Instance 
        {
            get { return instance; }
        }

        public void Lock()
        {
            lockCount++;
        }

        public void UnLock()
        {
            lockCount--;
        }

        public bool IsLock 
        {
            get { return lockCount > 0; }
        }

        int lockCount = 0;
    }

	/// <summary>
	/// event raising process helps on sorting out an event raising life cycle:
	/// 1 recording locks
	/// 2 event raising
	/// 3 unlocks
	/// </summary>
	internal class OBDELIXEventRaising : IDisposable
	{
        /// <summary>
        /// Set once by the constructor; Dispose reads the same flags, so it releases exactly the
        /// guards the constructor took.
        /// </summary>
        EventOptions options = EventOptions.None;
        bool IsLockRegionState
        {
            // Mask test that is true only when every bit of LockRegionState is set in options.
            get { return ((int)EventOptions.LockRegionState & (int)options) == (int)EventOptions.LockRegionState; }
        }
        bool IsLockRefreshInspectorTab
        {
            // Tests the bit with value 4 of options.
            get { return (4 & (int)options) == 4; }
        }
        LogIndent logIndent;

        string eventName = string.Empty;
		public OBDELIXEventRaising(string eventName, EventOptions options)
		{
            this.options = options;
            this.eventName = eventName;
			logIndent = new LogIndent("raise " + eventName, true);

            if( this.IsLockRegionState )
            {
                Log.AddMessage("RegionState Lock: " + eventName);
                RegionStateGuard.Instance.Lock();
            }
            if( this.IsLockRefreshInspectorTab )
            {
                Log.AddMessage("RefreshInspectorTabState Lock: " + eventName);
                RefreshInspectorTabStateGuard.Instance.Lock();
            }
		}

		public void Dispose()
		{
            // Only the indent is cleared to prevent a second dispose; the guard unlocks below run
            // again on every call to Dispose.
            if( logIndent != null )
            {
                logIndent.Dispose();
                logIndent = null;
            }

            if( this.IsLockRegionState )
            {
			    RegionStateGuard.Instance.UnLock();
                Log.AddMessage("RegionState UnLock: " + eventName);
            }
            if( this.IsLockRefreshInspectorTab )
            {
                RefreshInspectorTabStateGuard.Instance.UnLock();
                Log.AddMessage("RefreshInspectorTabState UnLock: " + eventName);
            }
		}
	}
}
