/*
 * Turns the COM connection-point events of a task pane object into two .NET events. The first
 * subscription calls Init, which finds the connection point on the wrapped container and creates
 * the helper list. Each add creates a new sink helper, advises it, and stores its cookie and
 * delegate. Each remove unadvises the first helper whose delegate equals the one given. When the
 * last helper is removed, the connection point and the list are cleared, so the next add runs Init
 * again. All accessors and Dispose lock on this instance, and Dispose unadvises every sink and
 * releases the connection point.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace FenveRa.Extensions
{
    internal sealed class _CustomTaskPaneEvents_EventProvider : CustomTaskPaneEvents_Event, IDisposable
    {
        private bool disposed;
        public _CustomTaskPaneEvents_EventProvider(Object obj)
        {
            // The cast throws InvalidCastException if obj does not implement
            // IConnectionPointContainer.
            m_ConnectionPointContainer = (IConnectionPointContainer)obj;
        }

        ~_CustomTaskPaneEvents_EventProvider()
        {
            // The finalizer shares the cleanup path with Dispose, and the disposed flag keeps that
            // cleanup from running twice.
            Dispose();
        }

        public event DockPositionStateChangeEventHandler DockPositionStateChange
        {
            add
            {
                lock (this)
                {
                    // The connection point is looked up lazily, on the first subscription or on
                    // the first one after all handlers were removed.
                    if (m_ConnectionPoint == null)
                        Init();

                    // Each subscription gets its own helper and Advise call, so adding the same
                    // delegate twice advises twice, and each remove undoes only one of them.
                    _CustomTaskPaneEvents_SinkHelper m_SinkHelper = new _CustomTaskPaneEvents_SinkHelper();
                    int cookie = 0;
                    // The cookie from Advise identifies this sink, and Unadvise needs it later.
                    m_ConnectionPoint.Advise(m_SinkHelper, out cookie);
                    m_SinkHelper.m_dwCookie = cookie;
                    m_SinkHelper.m_DockPositionStateChangeDelegate = value;
                    m_aEventSinkHelpers.Add(m_SinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    // The list is null if nothing was ever subscribed or if the last handler has
                    // already been removed.
                    if (m_aEventSinkHelpers == null || m_aEventSinkHelpers.Count == 0)
                        return;

                    for (int i = 0; i < m_aEventSinkHelpers.Count; i++)
                    {
                        _CustomTaskPaneEvents_SinkHelper m_SinkHelper = (_CustomTaskPaneEvents_SinkHelper)m_aEventSinkHelpers[i];
                        // Delegate Equals compares target and method, so a new delegate instance
                        // for the same method still matches.
                        if (m_SinkHelper.m_DockPositionStateChangeDelegate != null && m_SinkHelper.m_DockPositionStateChangeDelegate.Equals(value))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(m_SinkHelper.m_dwCookie);

                            // Clearing both fields here makes the next add call Init again.
                            if (m_aEventSinkHelpers.Count == 0)
                            {
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }

                            // Only the first matching helper is removed on each call.
                            break;
                        }
                    }

                }
            }
        }

        public event VisibleStateChangeEventHandler VisibleStateChange
        {
            add
            {
                lock (this)
                {
                    // This accessor follows the same pattern as DockPositionStateChange, storing
                    // the delegate in the helper's VisibleStateChange slot.
                    if (m_ConnectionPoint == null)
                        Init();

                    _CustomTaskPaneEvents_SinkHelper m_SinkHelper = new _CustomTaskPaneEvents_SinkHelper();
                    int cookie = 0;
                    m_ConnectionPoint.Advise(m_SinkHelper, out cookie);
                    m_SinkHelper.m_dwCookie = cookie;
                    m_SinkHelper.m_VisibleStateChangeDelegate = value;
                    m_aEventSinkHelpers.Add(m_SinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    if (m_aEventSinkHelpers == null || m_aEventSinkHelpers.Count == 0)
                        return;

                    for (int i = 0; i < m_aEventSinkHelpers.Count; i++)
                    {
                        _CustomTaskPaneEvents_SinkHelper m_SinkHelper = (_CustomTaskPaneEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if (m_SinkHelper.m_VisibleStateChangeDelegate != null && m_SinkHelper.m_VisibleStateChangeDelegate.Equals(value))
                        {
                            // The helper is taken out of the list before Unadvise, and only the
                            // first match is removed.
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(m_SinkHelper.m_dwCookie);

                            if (m_aEventSinkHelpers.Count == 0)
                            {
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }

                            break;
                        }
                    }

                }
            }
        }
        public void Dispose()
        {
            if (!disposed)
            {
                // The flag is set before any cleanup, so a second call, including one from the
                // finalizer, skips straight to GC.SuppressFinalize.
                disposed = true;
                // This takes the same lock as the event accessors, so no subscription can change
                // the list during cleanup.
                Monitor.Enter(this);
                try
                {
                    if (m_ConnectionPoint != null)
                    {
                        int count = m_aEventSinkHelpers.Count;
                        for (int i = 0; i < count; i++)
                        {
                            _CustomTaskPaneEvents_SinkHelper m_SinkHelper = (_CustomTaskPaneEvents_SinkHelper)m_aEventSinkHelpers[i];
                            m_ConnectionPoint.Unadvise(m_SinkHelper.m_dwCookie);
                        }

                        // ReleaseComObject drops this runtime wrapper's reference to the COM
                        // connection point.
                        Marshal.ReleaseComObject(m_ConnectionPoint);
                    }
                }
                catch (Exception)
                {
                    // Any exception ends cleanup and returns before GC.SuppressFinalize, although
                    // the finally still releases the lock.
                    return;
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            GC.SuppressFinalize(this);
        }
        private void Init()
        {
            // This local shadows the field and is copied into the field only after
            // FindConnectionPoint fills it.
            IConnectionPoint m_ConnectionPoint = null;
            byte[] _CustomTaskPaneEvents_Guid = new byte[]{
                0x3C,0x03,0x0C,0x00,0x00,0x00,0x00,0x00,0xC0,0x00,0x00,0x00,0x00,0x00,0x00,0x46};
            // The interface ID is built from the 16-byte array and passed by reference to
            // FindConnectionPoint.
            Guid CLSID_CustomTaskPaneEvents_Event = new Guid(_CustomTaskPaneEvents_Guid);
            m_ConnectionPointContainer.FindConnectionPoint(ref CLSID_CustomTaskPaneEvents_Event, out m_ConnectionPoint);
            this.m_ConnectionPoint = m_ConnectionPoint;
            // Each Init starts a new, empty helper list.
            m_aEventSinkHelpers = new ArrayList();
        }
        /// <summary>
        /// The list holds one sink helper per active subscription, with its cookie and delegate.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        private IConnectionPoint m_ConnectionPoint;
        private IConnectionPointContainer m_ConnectionPointContainer;
    }

}
