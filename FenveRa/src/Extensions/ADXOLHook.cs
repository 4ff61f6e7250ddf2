using System;

namespace FenveRa.Extensions
{
    /// <summary>
    /// Implements Outlook application hook.
    /// </summary>
    internal class ADXOLHook : OBDELIXCustomHostHook
    {
        /// <summary>
        /// Created on first use and released in Dispose.
        /// </summary>
        private ObdelixAppScrollWindow obdelixAppScrollWindow;
        internal ObdelixAppScrollWindow AppScrollWindow
        {
            get
            {
                if (obdelixAppScrollWindow == null)
                    obdelixAppScrollWindow = new ObdelixAppScrollWindow();
                return obdelixAppScrollWindow;
            }
        }

        /// <summary>
        /// Set from outside. On v2013, only a value of 138 allows explorer updates.
        /// </summary>
        private int currentView;
        internal int CurrentView
        {
            get { return currentView; }
            set { currentView = value; }
        }


        public ADXOLHook(int AHostVersion)
        {
            hostVersion = (OBDELIXHostVersion)AHostVersion;
            hostType = OBDELIXHostType.Outlook;
            if (!RegistrySettings.DisableKeyboardHook)
            {
                keyboardHook = new ADXOLKeyboardHook(this);
            }
            if (!RegistrySettings.DisableWndProcHook)
            {
                messageHook = new ADXOLMessageHook(IntPtr.Zero, this);
            }
            if (!RegistrySettings.DisableGetMessageHook)
            {
                getMessageHook = new ADXOLGetMessageHook(this);
            }
        }

        /// <summary>
        /// The base hooks are released first, and then the scroll window.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (obdelixAppScrollWindow != null)
            {
                obdelixAppScrollWindow.Dispose();
                obdelixAppScrollWindow = null;
            }
        }


        /// <summary>
        /// Allows to customize using of a specific hook.
        /// </summary>
        ///<param name="hookID">type of the hook to enable/disable</param>
        ///<param name="enable">create(true)/destroy(false) the selected custom hook</param>
        internal override
        void EnableHooks(OBDELIXEnabledHooks hookID, bool enable)
        {
            if (enable)
            {
                switch (hookID)
                {
                    case OBDELIXEnabledHooks.keyboard:
                        if (keyboardHook == null)
                        {
                            keyboardHook = new ADXOLKeyboardHook(this);
                        }
                        break;
                    case OBDELIXEnabledHooks.callWndProc:
                        if (messageHook == null)
                        {
                            messageHook = new ADXOLMessageHook(IntPtr.Zero, this);
                        }
                        break;
                    case OBDELIXEnabledHooks.getMessage:
                        if (getMessageHook == null)
                        {
                            getMessageHook = new ADXOLGetMessageHook(this);
                        }
                        break;
                }
            }
            else
            {
                base.EnableHooks(hookID, enable);
            }
        }
        /// <summary>
        /// Marks the object as driven by the hook. It is queued only if the message hook exists,
        /// and is otherwise just marked.
        /// </summary>
        public void AddHandleHookWatchObject(IProcessHookEvent watchObject)
        {
            if (watchObject != null)
            {
                watchObject.WatchEngineIsHook = true;
                if (this.messageHook != null)
                {
                    (this.messageHook as ADXOLMessageHook).AddWatchObjects(watchObject);
                }
            }
        }

        internal void UpdateOLExplorerParam(IntPtr ARegionHandle, IntPtr AWindowPosPtr)
        {
            // v2010 always updates. v2013 updates only for view 138. Any other version never
            // updates.
            bool allow_update = HostVersion == OBDELIXHostVersion.v2010;
            if (HostVersion == OBDELIXHostVersion.v2013)
                allow_update = currentView == 138;
            if (allow_update)
            {
                // Loaded on demand. If loading fails, the update is skipped.
                if (intResource == null)
                    InitializeIntResource();            
                if (intResource != null)
                    intResource.DoUpdateOLExplorerParam(ARegionHandle, AWindowPosPtr);
            }
        }

        internal void UpdateOLScrollBar(IntPtr ScrollHandle)
        {
            if (this.HostVersion == OBDELIXHostVersion.v2010)
            {
                IntPtr parent = WindowsAPI.GetParent(ScrollHandle);
                IntPtr OldProc = WindowsAPI.GetWindowLongCheckUnicode(parent, (int)WindowLongFlags.GWL_WNDPROC);
                // The parent's current window procedure is called directly. A reply of 77 to
                // msgExists means it is subclassed, and only then is the scroll window attached.
                if (WindowsAPI.CallWindowProc(OldProc, parent, (int)SubclassMessages.msgExists, IntPtr.Zero, IntPtr.Zero).ToInt32() == SubclassMessages.resOk)
                {
                    // Clearing first makes the next assignment count as a new handle, even if it
                    // is the same one.
                    this.AppScrollWindow.Handle = IntPtr.Zero;
                    this.AppScrollWindow.Handle = ScrollHandle;
                }
            }
        }

    }
}
