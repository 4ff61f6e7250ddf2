/*
 * A small task type. Run queues the work once on the thread pool. The worker runs InvokeTask with
 * Current set for its thread and records any exception. It then runs the callback directly, or
 * posts it to the given SynchronizationContext. Abort only sets the state: work not yet started is
 * skipped, running work sees the state only by calling ThrowIfAborted, and an aborted task gets no
 * callback. VTask<TResult> supplies the work as a Func and the callback as an Action.
 */
using System;
using System.Threading;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;

namespace BelvoNor.VTask
{
    public abstract class VTaskBase
    {
        /// <summary>
        /// Each thread has its own value. It is set only while InvokeTask runs on the pool thread.
        /// </summary>
        [ThreadStatic]
        public static VTaskBase _current;

        public VTaskBase(string title, SynchronizationContext callbackcntx)
        {
            Title = title;
            CallbackSyncContext = callbackcntx;
            State = VTaskState.Created;
        }


        public static VTaskBase Current
        {
            get { return _current; }
            protected set { _current = value; }
        }

        public string Title
        {
            get;
            private set;
        }

        public VTaskState State { get; protected set; }
        public SynchronizationContext CallbackSyncContext { get; private set; }
        public Exception Exception { get; private set; }

        public bool Run()
        {
            // Only a task in the Created state can start, so a second Run returns false. The state
            // goes back to Created if queuing fails.
            if (State != VTaskState.Created)
                return false;
            State = VTaskState.Scheduled;
            var ret = ThreadPool.QueueUserWorkItem((state) => PrivateInvokeTask(), null);
            if (!ret)
            {
                State = VTaskState.Created;
                return false;
            }

            return true;

        }

        public bool Abort()
        {
            // Sets the state unconditionally, whatever it was.
            State = VTaskState.Aborted;
            return true;
        }

        public static void ThrowIfAborted()
        {
            // Outside a running task this does nothing.
            if (Current == null)
                return;

            if (Current.State != VTaskState.Aborted)
                return;

            throw new OperationCanceledException();
        }

        private void PrivateInvokeTask()
        {
            try
            {
                // This return skips the rest of the method, so a task aborted before it starts
                // gets no callback and stays Aborted rather than Completed.
                if (State == VTaskState.Aborted)
                    return;

                State = VTaskState.Running;
                Current = this;
                InvokeTask();
            }
            catch (Exception ex)
            {
                // This also catches the OperationCanceledException from ThrowIfAborted. The
                // callback is still dispatched afterwards.
                Exception = ex;
            }
            finally
            {
                Current = null;
            }

            // With no context, the callback runs on the pool thread.
            if (CallbackSyncContext == null)
            {
                PrivateInvokeCallback();
            }
            else
            {
                CallbackSyncContext.Post((state) => PrivateInvokeCallback(), null);
            }
        }

        private void PrivateInvokeCallback()
        {
            // A task aborted while running skips its callback. Exceptions from the callback are
            // swallowed, and the state becomes Completed either way.
            if (State != VTaskState.Aborted)
            {
                try
                {
                    InvokeCallback();
                }
                catch (Exception ex)
                {
                    ex.NOOP();
                }
            }
            State = VTaskState.Completed;
        }

        protected abstract void InvokeTask();
        protected abstract void InvokeCallback();
    }


    public class VTask<TResult> : VTaskBase
    {
        private Func<TResult> _task;
        private Action<VTask<TResult>> _callback;
        private TResult _result;

        public VTask(string title, SynchronizationContext callbackcntx) :
            base(title, callbackcntx)
        {


        }

        public Func<TResult> Task
        {
            get { return _task; }
            set
            {
                _task = value;
            }
        }

        public Action<VTask<TResult>> Callback
        {
            get { return _callback; }
            set
            {
                _callback = value;
            }
        }

        public TResult Result
        {
            // Stays default(TResult) until the task returns, and remains so if it threw.
            get { return _result; }

        }

        protected override void InvokeTask()
        {
            // Task must be set before Run. A null Task throws here, and the exception is stored in
            // Exception.
            _result = Task.Invoke();
        }

        protected override void InvokeCallback()
        {
            if (_callback != null)
            {
                _callback.Invoke(this);
            }
        }
    }
}
