using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
    /// <summary>
    /// The hooks of one host application: each kind may be switched off in the registry, and the
    /// shared native resource that hosts the task panes is loaded on first use.
    /// </summary>
    internal abstract class OBDELIXCustomHostHook : IDisposable
    {
        protected OBDELIXHostVersion hostVersion;
        protected OBDELIXHostType hostType;
        protected OBDELIXMessageHook messageHook;
        protected OBDELIXMessageRetHook messageRetHook;
        protected OBDELIXGetMessageHook getMessageHook;
        protected OBDELIXKeyboardHook keyboardHook;
        protected OBDELIXIntResource intResource;
        private bool menuActive;
        private IntPtr activeFormHandle = IntPtr.Zero;

        public OBDELIXHostVersion HostVersion
        {
            get { return hostVersion; }
        }

        /// <summary>
        /// True while the host's menu or ribbon has the keyboard.
        /// </summary>
        public bool MenuActive
        {
            get { return menuActive; }
            set { menuActive = value; }
        }

        /// <summary>
        /// The add-in form that holds the focus, or zero.
        /// </summary>
        public IntPtr ActiveFormHandle
        {
            get { return activeFormHandle; }
            set { activeFormHandle = value; }
        }

        /// <summary>
        /// Subclasses create the hooks; disabling is common to all hosts.
        /// </summary>
        internal virtual void EnableHooks(OBDELIXEnabledHooks hookID, bool enable)
        {
            if (enable)
                return;
            switch (hookID)
            {
                case OBDELIXEnabledHooks.keyboard:
                    if (keyboardHook != null) { keyboardHook.Dispose(); keyboardHook = null; }
                    break;
                case OBDELIXEnabledHooks.callWndProc:
                    if (messageHook != null) { messageHook.Dispose(); messageHook = null; }
                    break;
                case OBDELIXEnabledHooks.retWndProc:
                    if (messageRetHook != null) { messageRetHook.Dispose(); messageRetHook = null; }
                    break;
                case OBDELIXEnabledHooks.getMessage:
                    if (getMessageHook != null) { getMessageHook.Dispose(); getMessageHook = null; }
                    break;
            }
        }

        /// <summary>
        /// Takes the instance another add-in already registered in the running object table, or
        /// creates one in its own application domain; on failure intResource stays null.
        /// </summary>
        protected void InitializeIntResource()
        {
            try
            {
                intResource = OBDELIXIntResource.GetInstance();
                if (intResource == null)
                {
                    AppDomain domain;
                    intResource = OBDELIXIntResource.LoadAssembly(out domain);
                }
                Exception e = intResource.Register();
                if (e != null)
                    Log.AddWarning("OBDELIXCustomHostHook.InitializeIntResource: " + e.Message);
            }
            catch (Exception e)
            {
                intResource = null;
                Log.AddException("OBDELIXCustomHostHook.InitializeIntResource: " + e.Message, e.StackTrace);
            }
        }

        public int AddCTP(object CTPFactory, object CTPParentWindow, IntPtr pCTPParam)
        {
            if (intResource == null)
                InitializeIntResource();
            return intResource == null ? 1 : intResource.DoAddCTP(CTPFactory, CTPParentWindow, pCTPParam);
        }

        public int UpdateCTP(object CTPParentWindow, IntPtr pCTPParam)
        {
            if (intResource == null)
                InitializeIntResource();
            return intResource == null ? 1 : intResource.DoUpdateCTP(CTPParentWindow, pCTPParam);
        }

        public int DeleteCTP(int position, object CTPParentWindow)
        {
            if (intResource == null)
                InitializeIntResource();
            return intResource == null ? 1 : intResource.DoDeleteCTP(position, CTPParentWindow);
        }

        public virtual void Dispose()
        {
            EnableHooks(OBDELIXEnabledHooks.keyboard, false);
            EnableHooks(OBDELIXEnabledHooks.callWndProc, false);
            EnableHooks(OBDELIXEnabledHooks.retWndProc, false);
            EnableHooks(OBDELIXEnabledHooks.getMessage, false);
            if (intResource != null)
            {
                intResource.Unregister();
                intResource = null;
            }
        }
    }

    /// <summary>
    /// One thread hook of the host's UI thread; exceptions are logged so they never reach the
    /// host's hook chain.
    /// </summary>
    internal abstract class OBDELIXHook : IDisposable
    {
        private WindowsAPI.CustomHook hook;

        protected OBDELIXHook(int hookType)
        {
            hook = new WindowsAPI.CustomHook((WindowsAPI.HookType)hookType);
            hook.OnCallHook += CallHook;
        }

        private int CallHook(IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                return OnCallHook(wParam, lParam, ref handled);
            }
            catch (Exception e)
            {
                Log.AddException(GetType().Name + ".OnCallHook: " + e.Message, e.StackTrace);
                return 0;
            }
        }

        protected abstract int OnCallHook(IntPtr wParam, IntPtr lParam, ref bool handled);

        public virtual void Dispose()
        {
            if (hook != null)
            {
                hook.OnCallHook -= CallHook;
                hook.Dispose();
                hook = null;
            }
        }
    }

    /// <summary>
    /// WH_CALLWNDPROC: sees each sent message before the window procedure.
    /// </summary>
    internal abstract class OBDELIXMessageHook : OBDELIXHook
    {
        protected OBDELIXMessageHook() : base((int)WindowsAPI.HookType.WH_CALLWNDPROC)
        {
        }

        protected override int OnCallHook(IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (lParam != IntPtr.Zero)
                DefaultHandler((WindowsAPI.CWPSTRUCT)Marshal.PtrToStructure(lParam, typeof(WindowsAPI.CWPSTRUCT)));
            return 0;
        }

        protected abstract void DefaultHandler(WindowsAPI.CWPSTRUCT msg);
    }

    /// <summary>
    /// WH_CALLWNDPROCRET: sees each sent message with the window procedure's result.
    /// </summary>
    internal class OBDELIXMessageRetHook : OBDELIXHook
    {
        public OBDELIXMessageRetHook() : base(12)
        {
        }

        protected override int OnCallHook(IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (lParam != IntPtr.Zero)
                DefaultHandler((WindowsAPI.CWPRETSTRUCT)Marshal.PtrToStructure(lParam, typeof(WindowsAPI.CWPRETSTRUCT)));
            return 0;
        }

        protected virtual void DefaultHandler(WindowsAPI.CWPRETSTRUCT msg)
        {
        }
    }

    /// <summary>
    /// WH_GETMESSAGE: a key message taken from the queue for a control of an add-in form goes
    /// through the form's own preprocessing (Tab, arrows, Enter, Escape, mnemonics), which the
    /// host's message loop never calls; a message the form handled is turned into WM_NULL.
    /// </summary>
    internal class OBDELIXGetMessageHook : OBDELIXHook
    {
        private const int PM_REMOVE = 1;
        private const int WM_KEYFIRST = 0x0100;
        private const int WM_KEYLAST = 0x0108;

        protected OBDELIXCustomHostHook fParent;

        public OBDELIXGetMessageHook() : base(3)
        {
        }

        protected override int OnCallHook(IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (lParam == IntPtr.Zero || (int)wParam != PM_REMOVE)
                return 0;
            WindowsAPI.MSG msg = (WindowsAPI.MSG)Marshal.PtrToStructure(lParam, typeof(WindowsAPI.MSG));
            if (msg.message < WM_KEYFIRST || msg.message > WM_KEYLAST)
                return 0;
            if (fParent != null && fParent.MenuActive)
                return 0;
            IntPtr formHandle = IntPtr.Zero;
            if (!Utils.IsObdelixFormHandle(msg.hwnd, ref formHandle))
                return 0;
            Control control = Control.FromChildHandle(msg.hwnd);
            if (control == null)
                return 0;
            Message m = Message.Create(msg.hwnd, msg.message, msg.wParam, msg.lParam);
            if (control.PreProcessControlMessage(ref m) == PreProcessControlState.MessageProcessed)
            {
                msg.message = 0;
                Marshal.StructureToPtr(msg, lParam, false);
            }
            return 0;
        }
    }

    /// <summary>
    /// WH_KEYBOARD: a key pressed while the focus is inside the active add-in form means the host's
    /// menu loop is over, so a menu state left set is cleared.
    /// </summary>
    internal class OBDELIXKeyboardHook : OBDELIXHook
    {
        protected OBDELIXCustomHostHook fParent;

        public OBDELIXKeyboardHook() : base(2)
        {
        }

        protected override int OnCallHook(IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (fParent != null && fParent.MenuActive && fParent.ActiveFormHandle != IntPtr.Zero)
            {
                IntPtr formHandle = IntPtr.Zero;
                if (Utils.IsObdelixFormHandle(WindowsAPI.GetFocus(), ref formHandle) && formHandle == fParent.ActiveFormHandle)
                    fParent.MenuActive = false;
            }
            return 0;
        }
    }

    internal class ADXXLKeyboardHook : OBDELIXKeyboardHook
    {
        public ADXXLKeyboardHook(IntPtr AHostHandle, ADXXLHook parent) : base()
        {
            fParent = parent;
        }
    }

    internal class ADXXLGetMessageHook : OBDELIXGetMessageHook
    {
        public ADXXLGetMessageHook(ADXXLHook parent) : base()
        {
            fParent = parent;
        }
    }

    internal class ADXXLMessageRetHook : OBDELIXMessageRetHook
    {
        public ADXXLMessageRetHook(ADXXLHook parent) : base()
        {
        }
    }
}
