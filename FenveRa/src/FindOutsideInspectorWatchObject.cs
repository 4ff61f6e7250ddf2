/*
 * Keeps the manager's latest known inspector count in step with the actual count whenever a window
 * of one class is shown. Hook events arrive through ProcessHookEvent, and a WM_SHOWWINDOW for a
 * window whose class name matches the literal runs DoExecute. DoExecute compares the manager's
 * latest known count with the count returned by a synchronous message. A higher known count
 * triggers a synchronous update message, and a lower one triggers a posted find message. The three
 * message objects are owned here and disposed with the watch object.
 */
using System;
using System.Windows.Forms;

using FenveRa.Extensions;

namespace FenveRa
{
    internal class FindOutsideInspectorWatchObject : WatchObject, IProcessHookEvent
    {
        private FenveRaManager _formsManager;
        private GetActualInspectorsCountMessage _getActualInspectorsCountMessage;
        private UpdateLatestKnownActualInspectorsCountMessage _updateLatestKnownActualInspectorsCountMessage;
        private FindOutsideInspectorMessage _findOutsideInspectorMessage;
        private int _actualInspectorsCount = -1;

        /// <summary>
        /// Each read sends the count message and caches the reply in _actualInspectorsCount, so
        /// every use of this property costs one synchronous SendMessage.
        /// </summary>
        private int ActualInspectorsCount
        {
            get
            {
                _actualInspectorsCount = (int)_getActualInspectorsCountMessage.SendMessage(IntPtr.Zero, IntPtr.Zero);
                return _actualInspectorsCount;
            }
        }

        /// <summary>
        /// Returns -1 when no manager is attached.
        /// </summary>
        private int RegisterInspectorsCount
        {
            get
            {
                if (_formsManager == null)
                {
                    return -1;
                }
                return _formsManager.RegisterInspectorsCount;
            }
        }

        private int LatestKnownActualInspectorsCount
        {
            get { return _formsManager.LatestKnownActualInspectorsCount; }
        }

        public FindOutsideInspectorWatchObject(Object inspectors,
            FenveRaManager formsManager,
            GetActualInspectorsCountMessage getActualInspectorsCountMessage,
            UpdateLatestKnownActualInspectorsCountMessage updateLatestKnownActualInspectorsCountMessage,
            FindOutsideInspectorMessage findOutsideInspectorMessage)
        {
            _formsManager = formsManager;
            _getActualInspectorsCountMessage = getActualInspectorsCountMessage;
            _updateLatestKnownActualInspectorsCountMessage = updateLatestKnownActualInspectorsCountMessage;
            _findOutsideInspectorMessage = findOutsideInspectorMessage;
        }

        public override void Dispose()
        {
            _formsManager = null;

            if (_getActualInspectorsCountMessage != null)
            {
                _getActualInspectorsCountMessage.Dispose();
                _getActualInspectorsCountMessage = null;
            }

            if (_updateLatestKnownActualInspectorsCountMessage != null)
            {
                _updateLatestKnownActualInspectorsCountMessage.Dispose();
                _updateLatestKnownActualInspectorsCountMessage = null;
            }

            if (_findOutsideInspectorMessage != null)
            {
                _findOutsideInspectorMessage.Dispose();
                _findOutsideInspectorMessage = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Each test reads both counts afresh, so the second test sees whatever the update send
        /// changed. Example: known 2 and actual 3 sends no update and posts a find; known 3 and
        /// actual 3 does nothing.
        /// </summary>
        protected override void DoExecute(Int32 Message)
        {
            if (LatestKnownActualInspectorsCount > ActualInspectorsCount)
            {
                _updateLatestKnownActualInspectorsCountMessage.SendMessage(IntPtr.Zero, IntPtr.Zero);
            }

            if (LatestKnownActualInspectorsCount < ActualInspectorsCount)
            {
                _findOutsideInspectorMessage.PostMessage(IntPtr.Zero, IntPtr.Zero);
            }
        }

        /*
        * Message Sink for Hook Events (From Hook Engine)
        **************************************************/
        public void ProcessHookEvent(IntPtr hWnd, Int32 Message, IntPtr wParam, IntPtr lParam)
        {
            // Without a manager the object asks to be removed instead of handling the event.
            if (_formsManager == null)
            {
                StopWatch = true;
                return;
            }

            switch (Message)
            {
                case WindowsAPI.WM_SHOWWINDOW:
                    {
                        string ClassName;

                        ClassName = WindowsAPI.GetClassName(hWnd);
                        if (Globals.CompareOBDELIXStrings(ClassName, "rctrl_renwnd32"))
                        {
                            DoExecute(Message);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Not bound to a window, so both handles report IntPtr.Zero.
        /// </summary>
        public IntPtr HostHandle
        {
            get { return IntPtr.Zero; }
        }

        public IntPtr WindowHandle
        {
            get { return IntPtr.Zero; }
        }

        public void START_WM_SETREDRAW(IntPtr window)
        {
        }

        public void END_WM_SETREDRAW(IntPtr window)
        {
        }

    }
}
