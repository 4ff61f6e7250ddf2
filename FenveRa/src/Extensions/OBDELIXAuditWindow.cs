using System;
using System.Runtime.InteropServices;

namespace FenveRa.Extensions
{
    /// <summary>
    /// Tracks one window by its class path under the host. A parent that is not the host is held in
    /// a chain of owner entries, and the window counts as visible only if it and every owner are
    /// visible.
    /// </summary>
    internal class OBDELIXAuditWindow
    {
        public OBDELIXAuditWindow(IntPtr hostHandle, ObdelixItemType itemType, string classPath)
        {
            this.fObdelixItem = itemType;
            this.fClassPath = classPath;
            this.fHostHandle = hostHandle;
        }

        public void Dispose()
        {
            if (fOwner != null)
            {
                fOwner.Dispose();
                fOwner = null;
            }
        }

        public bool Visible
        {
            get 
            {
                bool r = fVisible;
                if (fVisible && (fOwner != null))
                    r = fOwner.Visible;
                return r;
            }

        }

        /// <summary>
        /// Returns true if the handle is this window or one of its owners. The receiver is told
        /// only when the combined visibility changes and this entry has a class path, so owner
        /// entries never send notices.
        /// </summary>
        public bool UpdateVisible(IntPtr handle, bool visible)
        {
            bool result = false;
            bool isVisible = this.Visible;
            if (this.Handle == handle)
            {
                result = true;
                fVisible = visible;
            }
            else
                if (fOwner != null)
                    result = fOwner.UpdateVisible(handle, visible);

            if (result)
            {
                bool nextVisible = this.Visible;
                if ((isVisible != nextVisible) && (this.fClassPath != String.Empty))
                {
                    auditWindowParam.itemType = this.fObdelixItem;
                    auditWindowParam.Handle = this.Handle;
                    auditWindowParam.HostHandle = fHostHandle;
                    auditWindowParam.Visible = nextVisible;
                    // Host window painting is locked while the receiver handles the notice, and
                    // always unlocked in finally.
                    WindowsAPI.APILockWindowUpdate(this.fHostHandle);
                    try
                    {
                        SendMessageToReceiverWindow(ref auditWindowParam);
                    }
                    finally
                    {                        
                        WindowsAPI.APILockWindowUpdate(IntPtr.Zero);
                    }                    
                }
                
                        
                
            }
            return result;
        }

        /// <summary>
        /// Acts only when the handle's path matches. A replaced window is first reported as hidden,
        /// so the receiver sees the old one disappear before the new one's state.
        /// </summary>
        public void UpdateHandle(IntPtr handle)
        {
            string path = Utils.GetWindowPath(fHostHandle, handle);
            if (path == this.fClassPath)
            {
                int style = (int)WindowsAPI.GetWindowLongCheckUnicode(handle, (int)WindowLongFlags.GWL_STYLE);
                bool visible = ((style & (int)WindowStyles.WS_VISIBLE) > 0);
                if (handle != this.Handle)
                    UpdateVisible(this.Handle, false);
                this.Handle = handle;
                UpdateVisible(handle, visible);
            }
        }

        public void DestroyHandle(IntPtr handle)
        { }
        



        internal void SendMessageToReceiverWindow(ref OBDELIXAuditWindowParam awp)
        {
            IntPtr p = IntPtr.Zero;
            try
            {
                // The structure is copied to unmanaged memory for the call and freed afterwards.
                // The receiver must not keep the pointer.
                p = Marshal.AllocHGlobal(Marshal.SizeOf(awp));
                Marshal.StructureToPtr(awp, p, false);
                Utils.SendMessageFindWindows(WindowsAPI.GetDesktopWindow(), IntPtr.Zero,
                    Utils.OBDELIXOeReceiverWindowCaption,
                    string.Empty,
                    (int)SubclassMessages.msgObdelixCommand,
                    (IntPtr)88, p, false);
            }
            finally
            {
                if (p != IntPtr.Zero)
                    Marshal.FreeHGlobal(p);
            }
        }

        internal OBDELIXAuditWindowParam auditWindowParam;

        private OBDELIXAuditWindow fOwner;

        private IntPtr fHostHandle = IntPtr.Zero;
        private IntPtr fHandle = IntPtr.Zero;
        private string fClassPath;
        private bool fVisible;
        private ObdelixItemType fObdelixItem;

        public IntPtr Handle
        {
            get { return fHandle; }
            // Setting a new handle links its parent as owner, unless the parent is zero or the
            // host. The owner entry is reused and given the parent's current WS_VISIBLE state.
            set
            {
                if (value != fHandle)
                {
                    fHandle = value;
                    IntPtr parent = WindowsAPI.GetParent(fHandle);
                    if ((parent != IntPtr.Zero) && (parent != fHostHandle))
                    {
                        if (fOwner == null)
                            fOwner = new OBDELIXAuditWindow(this.fHostHandle, this.ObdelixItem, string.Empty);
                        fOwner.Handle = parent;
                        int style = (int)WindowsAPI.GetWindowLongCheckUnicode(parent, (int)WindowLongFlags.GWL_STYLE);
                        fOwner.fVisible = ((style & (int)WindowStyles.WS_VISIBLE) > 0);
                    }
                }
            }
        }

        public ObdelixItemType ObdelixItem
        {
            get { return fObdelixItem; }
            set { fObdelixItem = value; }
        }
        
    }
}
