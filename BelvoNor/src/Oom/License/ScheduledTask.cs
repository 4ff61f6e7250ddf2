/*
 * Runs a unit of work on the add-in's work queue, either at once or after a delay, then posts any
 * callback the work returns via Globals.ThisAddIn.AddinThreadPost. A delayed task waits on a pool
 * thread until the delay ends or Cancel wakes it early. Canceled and Completed are shared flags
 * between Cancel, the waiting thread and the queued work, and exceptions are swallowed.
 */
using System;
using System.Threading;
using Bratatra.Framework.Core.Log.Interface;
using Vallenex.Core;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;

namespace BelvoNor.Oom.License
{
    public class ScheduledTask
    {
        /// <summary>
        /// Cancel signals this so a delayed wait ends at once instead of running out the full
        /// delay.
        /// </summary>
        readonly ManualResetEventSlim mre = new ManualResetEventSlim();
        private string _name = "<unnammed task>";

        public bool Name { get; private set; }
        public bool Canceled { get; private set; }
        public bool Completed { get; private set; }

        public void Cancel()
        {
            // This guard makes Cancel do nothing once the task has finished or was already
            // cancelled, so the message is logged at most once.
            if (Completed == false && Canceled == false)
            {
                Canceled = true;
                mre.Set();
                LogManager.Log("Cancelling " + _name + ".");
            }
        }

        public ScheduledTask(string name, Func<Action> work, TimeSpan delay)
        {
            _name = name;
            Canceled = false;
            Completed = false;
            LogManager.Log("Scheduling " + _name + " ( " + delay + " ).");

            Action theThread = () => {
                try {
                    // Returns when the delay passes or when Cancel sets the event; the Canceled
                    // flag tells which one happened.
                    mre.Wait(delay);
                    if (Canceled == false) {
                        Run(work);
                    }
                }
                catch (Exception ex) {
                    ObjectHelper.NOOP(ex);
                }
            };

            ThreadPoolExt.Queue(theThread);
        }

        public ScheduledTask(string name, Func<Action> work)
        {
            _name = name;
            Canceled = false;
            Completed = false;
            Run(work);
        }

        void Run(Func<Action> work)
        {
            Globals.ThisAddIn.QueueWorkItem(_name, () => {
                try {
                    try {
                        // Canceled is checked before the work and again before its callback is
                        // posted, so a cancel that arrives while the work runs still stops the
                        // callback.
                        if (Canceled == false) {
                            Action cb = work();
                            if (Canceled == false && cb != null) {
                                Post(s => cb());
                            }
                        }
                    }
                    catch (Exception ex) {
                        ObjectHelper.NOOP(ex);
                    }
                }
                finally {
                    // This is in a finally block so Completed becomes true even when the work
                    // throws or a cancel skipped it.
                    Completed = true;
                }
            });
        }

        void Post(SendOrPostCallback cb)
        {
            Globals.ThisAddIn.AddinThreadPost(cb, null);
        }

    }
}
