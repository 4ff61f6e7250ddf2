using System;
using System.Collections.Generic;
using Bratatra.Core;

namespace BelvoNor.Oom
{
    /// <summary>
    /// Node of the wrapper tree under OomApplication. Events raised on a node are handled by it and
    /// then passed up to its parent; event monitors are switched on and off by event type.
    /// </summary>
    public class OomObject : NotifyPropertyChangedObject
    {
        private OomObject _parent;
        private readonly HashSet<Type> _monitors = new HashSet<Type>();
        private List<IDisposable> _disposables = new List<IDisposable>();

        public OomObject(OomObject parent)
        {
            _parent = parent;
        }

        public OomApplication OomApplication
        {
            get { return FindHierarchy<OomApplication>(); }
        }

        public void DetachFromParent()
        {
            _parent = null;
        }

        /// <summary>
        /// Returns the first node of type T from this one up to the root, or null.
        /// </summary>
        public T FindHierarchy<T>() where T : OomObject
        {
            for (OomObject node = this; node != null; node = node._parent)
            {
                T found = node as T;
                if (found != null)
                    return found;
            }
            return null;
        }

        public OomAccount GetOomAccount()
        {
            return FindHierarchy<OomAccount>();
        }

        public void RaiseOomEvent(OomEvent evt)
        {
            HandleOomEvent(evt);
        }

        /// <summary>
        /// Passes the event to the parent; the root returns true. Returning false stops the event.
        /// </summary>
        protected virtual bool HandleOomEvent(OomEvent evt)
        {
            if (_parent == null)
                return true;
            return _parent.HandleOomEvent(evt);
        }

        #region Lifecycle and monitors

        public virtual void StartUsing()
        {
        }

        /// <summary>
        /// Stops every monitor that was started and disposes the objects kept for later disposal.
        /// </summary>
        public virtual void StopUsing()
        {
            foreach (Type evttype in _monitors)
                EnableMonitor(evttype, false);
            _monitors.Clear();
            DisposeObjects();
        }

        public virtual IEnumerable<Type> EnumEventMonitors()
        {
            yield break;
        }

        /// <summary>
        /// Hooks (enable) or unhooks the source of the given event type; returns false for a type
        /// this object does not monitor.
        /// </summary>
        protected virtual bool EnableMonitor(Type evttype, bool enable)
        {
            return false;
        }

        /// <summary>
        /// A monitor already started is not hooked a second time.
        /// </summary>
        public bool StartMonitor(Type evttype)
        {
            if (_monitors.Contains(evttype))
                return true;
            if (!EnableMonitor(evttype, true))
                return false;
            _monitors.Add(evttype);
            return true;
        }

        #endregion

        #region Disposables

        public void AddDisposableObject(IDisposable disposable)
        {
            _disposables.Add(disposable);
        }

        /// <summary>
        /// Hands the kept objects over to the caller, who then disposes them.
        /// </summary>
        public List<IDisposable> TakeDisposables()
        {
            var taken = _disposables;
            _disposables = new List<IDisposable>();
            return taken;
        }

        public void DisposeObjects()
        {
            foreach (var disposable in TakeDisposables())
                disposable.Dispose();
        }

        #endregion
    }

    /// <summary>
    /// Tree node that wraps one Outlook object.
    /// </summary>
    public class OomObjectWrapper<T> : OomObject
    {
        private T _wrapped;

        public OomObjectWrapper(OomObject parent, T wrapped)
            : base(parent)
        {
            _wrapped = wrapped;
        }

        public T WrappedObject
        {
            get { return _wrapped; }
        }

        public void SetWrappedObject(T wrapped)
        {
            _wrapped = wrapped;
        }
    }
}
