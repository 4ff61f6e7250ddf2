/*
 * Builds a drop target tied to a docked pane window inside the host. The constructor first finds
 * appHandle and subclassHandle, then takes windowRect from GetLayoutRect(0) and copies it into
 * subClassRect, because SetBounds does nothing while subClassRect is empty. GetLayoutRect asks
 * subclassHandle for the pane position by message. If that fails, it falls back to the gap between
 * appHandle and the host's client edge. GetLayoutParams reports the item as disabled.
 * OffsetExcludeItem enlarges a rectangle by the current pane height.
 */
namespace FenveRa.Extensions {
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;

    internal class ObdelixDragControlCTP : ObdelixDragControl {
        private IntPtr subclassHandle = IntPtr.Zero;

        /// <summary>
        /// Sets its fields directly and never passes them to a five-argument base constructor. The
        /// order below matters: both handles must be looked up before GetLayoutRect reads them.
        /// </summary>
        public ObdelixDragControlCTP(ObdelixDragCustomControl AParent, ObdelixRegionDragContainer AOwner, ObdelixItemType AItemType,
            OBDELIXWindowLayout ALayout, IntPtr AHandle) {
            parent = AParent;
            owner = AOwner;
            itemType = AItemType;
            layout = ALayout;
            // If HostHandle is zero or a search finds nothing, the handles stay IntPtr.Zero and
            // GetLayoutRect takes its fallback path.
            if (owner.HostHandle != IntPtr.Zero) {
                appHandle = Utils.FindAnyChildWindow(owner.HostHandle, "MsoDock" + Utils.WindowLayoutToString(layout), "",
                    false);
                if (appHandle != IntPtr.Zero) {
                    subclassHandle = Utils.FindAnyChildWindow(appHandle, Utils.ServiceCTPCaption, "", false);
                }
            }
            windowRect = GetLayoutRect(0);
            subClassRect = windowRect;
            SetBounds();
        }

        /// <summary>
        /// Returns the target area relative to owner.ObdelixHandle's window. It first asks the service
        /// window for the position; only a reply of 77 counts as success.
        /// </summary>
        protected override Rectangle GetLayoutRect(int LayoutIndex) {
            WindowsAPI.RECT windowRect;
            var rect = new WindowsAPI.RECT();
            var pos = new WindowsAPI.WINDOWPOS();
            // Unmanaged buffer sized for a WINDOWPOS and passed as the message's lParam for the
            // reply; it is freed on both the success and fallback paths.
            var posPtr = Marshal.AllocHGlobal(Marshal.SizeOf(pos));
            var res = false;
            WindowsAPI.GetWindowRect(owner.ObdelixHandle, out windowRect);
            // Because of short-circuit evaluation, no message is sent when subclassHandle is zero.
            if (subclassHandle != IntPtr.Zero &&
                (int) WindowsAPI.SendMessage(subclassHandle, (int) SubclassMessages.msgGetAppWindowPos,
                    (IntPtr) LayoutIndex, posPtr) == SubclassMessages.resOk) {
                pos = (WindowsAPI.WINDOWPOS) Marshal.PtrToStructure(posPtr, typeof (WindowsAPI.WINDOWPOS));
                // Converts position and size into edges, for example x=10 and cx=100 give Left 10
                // and Right 110.
                rect.Left = pos.x;
                rect.Top = pos.y;
                rect.Right = pos.x + pos.cx;
                rect.Bottom = pos.y + pos.cy;
                if (appHandle != IntPtr.Zero) {
                    var windowInfo = new WindowsAPI.WINDOWINFO();
                    WindowsAPI.GetWindowInfo(appHandle, out windowInfo);
                    // Treats the reply as relative to appHandle's client area and shifts it by
                    // that area's screen origin.
                    WindowsAPI.OffsetRect(ref rect, windowInfo.rcClient.Left, windowInfo.rcClient.Top);
                }
                res = true;
            }
            Marshal.FreeHGlobal(posPtr);
            if (!res) {
                WindowsAPI.WINDOWINFO hostWindowInfo;
                WindowsAPI.GetWindowInfo(owner.HostHandle, out hostWindowInfo);
                // Fallback: starts from appHandle's screen rectangle and spans from its inner edge
                // to the opposite host client edge. For example, Left with Right=300 and a host
                // client Right of 1000 gives 300..1000. Other layouts keep appHandle's rectangle.
                WindowsAPI.GetWindowRect(appHandle, out rect);
                switch (layout) {
                    case OBDELIXWindowLayout.Left:
                        rect.Left = rect.Right;
                        rect.Right = hostWindowInfo.rcClient.Right;
                        break;

                    case OBDELIXWindowLayout.Right:
                        rect.Right = rect.Left;
                        rect.Left = hostWindowInfo.rcClient.Left;
                        break;

                    case OBDELIXWindowLayout.Top:
                        rect.Top = rect.Bottom;
                        rect.Bottom = hostWindowInfo.rcClient.Bottom;
                        break;

                    case OBDELIXWindowLayout.Bottom:
                        rect.Bottom = rect.Top;
                        rect.Top = hostWindowInfo.rcClient.Top;
                        break;
                    default:
                        break;
                }
            }
            // Uses the local windowRect from the start of this method to turn screen coordinates
            // into ones relative to owner.ObdelixHandle's window.
            WindowsAPI.OffsetRect(ref rect, -windowRect.Left, -windowRect.Top);
            return WindowsAPI.GetNetRect(rect);
        }

        internal override void GetLayoutParams(ref ObdelixDragLayoutParams param) {
            param.Disabled = true;
            param.ItemType = itemType;
            // Moves the layout value eight bits left, so a value of 1 becomes 256.
            param.Layout = (OBDELIXWindowLayout) ((int) layout << 8);
            param.LayoutSize = 0;
            param.AppHandle = subclassHandle;
        }

        internal override void OffsetExcludeItem(ref Rectangle ARect) {
            // Acts only while fewer than two items are current. DockTop grows the rectangle upward
            // by pos.cy and keeps its bottom fixed, while DockBottom grows it downward and keeps
            // its top fixed. Other layouts leave it unchanged.
            if (owner.currentItemsCount < 2) {
                var pos = owner.currentScreenPos;
                switch (owner.currentLayout) {
                    case OBDELIXWindowLayout.DockTop:
                        ARect.Height += pos.cy;
                        ARect.Y -= pos.cy;
                        break;

                    case OBDELIXWindowLayout.DockBottom:
                        ARect.Height += pos.cy;
                        break;
                }
            }
        }
    }
}
