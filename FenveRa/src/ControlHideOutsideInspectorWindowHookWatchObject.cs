/*
 * Watches one hooked window for the manager and reports when it is destroyed. On WM_DESTROY it
 * calls the manager's OnHideOutsideInspectorWindow with the host handle and raises StopWatch so
 * watching ends; WM_CLOSE and WM_SHOWWINDOW are only logged.
 */
using System;
using System.Windows.Forms;

using FenveRa.Extensions;

namespace FenveRa
{
    internal class ControlHideOutsideInspectorWindowHookWatchObject : ControlHandleHookWatchObject
    {
        private FenveRaManager _formsManager;

        public ControlHideOutsideInspectorWindowHookWatchObject(IntPtr hostHandle, IntPtr windowHandle, FenveRaManager formsManager)
            : base(hostHandle, windowHandle)
        {
            Log.AddMessage("ControlHideOutsideInspectorWindowHookWatchObject");
            _formsManager = formsManager;
        }

        public override void ProcessHookEvent(IntPtr hWnd, int Message, IntPtr wParam, IntPtr lParam)
        {
            // With no manager there is nobody to notify, so the object only asks to stop being
            // watched.
            if (_formsManager == null)
            {
                StopWatch = true;
                return;
            }

            switch (Message)
            {
                case WindowsAPI.WM_DESTROY:
                    Log.AddMessage("ControlHideOutsideInspectorHookWatchObject.WM_DESTROY");
                    // The host handle stored at construction is passed on, not the hWnd of this
                    // message.
                    _formsManager.OnHideOutsideInspectorWindow(HostHandle);
                    StopWatch = true;
                    break;

                case WindowsAPI.WM_CLOSE:
                    Log.AddMessage("ControlHideOutsideInspectorHookWatchObject.WM_CLOSE");
                    break;

                case WindowsAPI.WM_SHOWWINDOW:
                    Log.AddMessage("ControlHideOutsideInspectorHookWatchObject.WM_SHOWWINDOW " + wParam.ToString());
                    break;
            }
        }
    }
}
