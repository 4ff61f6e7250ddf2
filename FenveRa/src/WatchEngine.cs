/*
 * Runs a set of watch objects on a timer and removes those that ask to stop. Start fires Execute
 * on a thread-pool timer every 10 ms. Each pass runs under the static LockObject and the list
 * lock: it calls Execute on every non-paused object, then disposes and removes each one whose
 * StopWatch is set. Add and DeleteByHostHandle change the list under the same list lock, and Stop
 * halts the timer and disposes every remaining object. OutlookHandleFinder and FindHandleUtils
 * forward window-handle lookups to Utils.
 */
using System;
using System.Threading;
using System.Collections;

using FenveRa.Extensions;

namespace FenveRa 
{
    internal class WatchEngine : IDisposable {

        /// <summary>
        /// Static, so passes of every WatchEngine instance are serialized against each other, not
        /// only passes within one engine.
        /// </summary>
        public static Object LockObject = new Object();

        private Timer timer;
		private IntPtr receiverHandle = IntPtr.Zero;
		
        private ArrayList watchObjects;
        
        private bool stop = false;
        /// <summary>
        /// Set while a pass runs, so a timer tick arriving meanwhile returns at once instead of
        /// waiting on the lock.
        /// </summary>
        private bool _isExecuting = false;

		public WatchEngine(IntPtr receiverHandle){
			this.receiverHandle = receiverHandle;

			watchObjects = new ArrayList();
		}

        /// <summary>
        /// Disposes each object, nulls its slot, then clears the list, all under the list lock; any
        /// exception is logged, not rethrown.
        /// </summary>
        private void ClearWatchObjects()
        {
            Log.AddMessage("WatchEngine.ClearWatchObjects");
            try
            {
                if (watchObjects != null)
                {
                    using (LogIndent li0 = new LogIndent("LOCK in ClearWatchObjects", true))
                    {
                        lock (watchObjects)
                        {
                            for (Int32 i = 0; i < watchObjects.Count; i++)
                            {
                                if (watchObjects[i] != null)
                                {
                                    ((WatchObject)watchObjects[i]).Dispose();
                                    watchObjects[i] = null;
                                }
                            }

                            watchObjects.Clear();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.AddException("WatchEngine.ClearWatchObjects: " + e.Message, e.StackTrace);
            }
        }

		public void Start(){
			TimerCallback timerDelegate = new TimerCallback(Execute);
			// Due time 0 and period 10: the first pass starts at once and later passes follow
			// every 10 ms on thread-pool threads.
			timer = new Timer(timerDelegate, null, 0, 10);	
		}

		/// <summary>
		/// Sets stop first so a pass already waiting on LockObject returns without running, then
		/// disposes the timer and disposes and clears all objects.
		/// </summary>
		public void Stop(){
			stop = true;

			if (timer != null){
				timer.Dispose();
				timer = null;
			}
            ClearWatchObjects();
		}

        public void Dispose()
        {
            Stop();

            // Dropping the list after Stop leaves Count, Exists and GetObject without a list to
            // read.
            watchObjects = null;

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Exceptions from any object are caught and logged for the whole pass, so the timer keeps
        /// firing.
        /// </summary>
        private void Execute(Object stateInfo)
        {
            try
            {
                if (_isExecuting)
                {
                    return;
                }

                lock (LockObject)
                {
                    try
                    {
                        _isExecuting = true;

                        if (stop)
                        {
                            return;
                        }

                        // Runs under the list lock, so Add or DeleteByHostHandle waits for the
                        // pass to end.
                        lock (watchObjects)
                        {
                            // First loop runs every object that is not paused, in list order.
                            for (int i = 0; 0 <= i && i < watchObjects.Count; i++)
                            {
                                if (!((WatchObject)watchObjects[i]).Pause)
                                {
                                    ((WatchObject)watchObjects[i]).Execute();
                                }
                            }

                            // The second loop advances i only when it keeps an element, because
                            // RemoveAt shifts the next element into slot i. For example, with A,
                            // B, C where A and B stop, both are removed at i = 0 and C is then
                            // checked at i = 0.
                            for (int i = 0; 0 <= i && i < watchObjects.Count; )
                            {
                                if (((WatchObject)watchObjects[i]).StopWatch) 
                                {
                                    if (i < watchObjects.Count)
                                    {
                                        ((WatchObject)watchObjects[i]).Dispose();
                                        watchObjects.RemoveAt(i);
                                    }
                                } 
                                else 
                                {
                                    i++;
                                }
                            }
                        }
                    }
                    finally
                    {
                        _isExecuting = false;
                    }
                }
            }
            catch (Exception e) 
            {
                Log.AddException("WatchEngine.Execute: " + e.Message, e.StackTrace);
            }
        }

		internal Int32 Count 
		{
			get { return watchObjects.Count; }
		}

		/// <summary>
		/// Null is ignored, and the list lock makes Add wait for a running pass.
		/// </summary>
		internal void Add(WatchObject watchObject)
		{
            Log.AddMessage("WatchEngine.Add");
			try
			{
				if (watchObject != null)
				{
                    using (LogIndent li0 = new LogIndent("LOCK in WatchEngine.Add", true))
                    {
                        lock (watchObjects)
                        {
                            watchObjects.Add(watchObject);
                        }
                    }
				}
			}
			catch(Exception e)
			{
                Log.AddException("WatchEngine.Add: " + e.Message, e.StackTrace);
			}
		}

		/// <summary>
		/// Matches the exact runtime type, so a subclass of watchObjectType does not count;
		/// GetObject returns the first such object or null.
		/// </summary>
		internal Boolean Exists(Type watchObjectType)
		{
			foreach(WatchObject wo in watchObjects)
			{
				if(wo.GetType() == watchObjectType) 
				{
					return true;
				}
			}
			return false;
		}

		internal WatchObject GetObject(Type watchObjectType)
		{
			foreach(WatchObject wo in watchObjects)
			{
				if(wo.GetType() == watchObjectType)
				{
					return wo;
				}
			}
			return null;
		}

		/// <summary>
		/// Disposes and removes every HostHandleWatchObject with the given host handle.
		/// </summary>
		internal void DeleteByHostHandle(IntPtr HostHandle)
		{
            using (LogIndent li0 = new LogIndent("WatchEngine.DeleteByHostHandle", true))
            {
                try
                {
                    using (LogIndent li = new LogIndent("LOCK in WatchEngine.DeleteByHostHandle", true))
                    {
                        lock (watchObjects)
                        {
                            for (Int32 i = 0; 0 <= i && i < watchObjects.Count; i++)
                            {
                                if (watchObjects[i] is HostHandleWatchObject && ((HostHandleWatchObject)watchObjects[i]).HostHandle == HostHandle)
                                {
                                    Log.AddMessage("watchObjects.RemoveAt " + i.ToString());
                                    ((WatchObject)watchObjects[i]).Dispose();
                                    watchObjects.RemoveAt(i);
                                    // Stepping back after a removal makes the loop check the
                                    // element shifted into slot i.
                                    i--;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.AddException("WatchEngine.DeleteByHostHandle: " + e.Message, e.StackTrace);
                }
            }
        }
	}

    /// <summary>
    /// Forwards lookups to Utils. The app-window lookup converts itemType to ObdelixItemType; the
    /// dock lookup ignores hostVersion and searches the host's children for a fixed window name and
    /// class, excluding no class.
    /// </summary>
    internal class OutlookHandleFinder : IHandleFinder
    {
        #region IHandleFinder Members

        public IntPtr GetAppWindowHandle(int hostVersion, int itemType, IntPtr hostHandle)
        {
            return FenveRa.Extensions.Utils.GetAppWindowHandle(hostVersion, (ObdelixItemType)itemType, hostHandle);
        }

        public IntPtr GetMsoDockTopWindowHandle(int hostVersion, IntPtr hostHandle)
        {
            return FenveRa.Extensions.Utils.FindChildWindow(hostHandle, "MsoDockTop", "MsoCommandBarDock", "", false);
        }

        #endregion
    }

    /// <summary>
    /// Static pass-through to Utils.FindChildWindow with the same arguments.
    /// </summary>
    internal class FindHandleUtils
    {
        internal static IntPtr FindChildWindow(IntPtr HWNDParent, String WindowName, String WindowClass, String ExcludeChildWindowClass, Boolean detail)
        {
            return FenveRa.Extensions.Utils.FindChildWindow(HWNDParent, WindowName, WindowClass, ExcludeChildWindowClass, detail);
        }
    }
}
