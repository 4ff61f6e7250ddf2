/*
 * Subclasses a native window so that every move or resize request puts it at 0,0 in its parent and
 * makes it fill the parent's client area. The default handling runs first; then the WINDOWPOS that
 * LParam points to is read, changed and written back.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Vallenex.Core.Common.Helper;


namespace BelvoNor
{
	public class MsoNUIPane : NativeWindow
	{

		protected override void OnHandleChange()
		{
			base.OnHandleChange();
		}

		public override void ReleaseHandle()
		{
			base.ReleaseHandle();
		}

		protected override void WndProc(ref Message msg)
		{
			if (msg.Msg == (int)Win32.WindowsMessages.WINDOWPOSCHANGING)
			{
				Win32.WINDOWPOS wpos = (Win32.WINDOWPOS)Marshal.PtrToStructure(msg.LParam, typeof(Win32.WINDOWPOS));
			}

			base.WndProc(ref msg);

			if (msg.Msg == (int)Win32.WindowsMessages.WINDOWPOSCHANGING)
			{
				bool changedwpos = false;

				Win32.WINDOWPOS wpos = (Win32.WINDOWPOS)Marshal.PtrToStructure(msg.LParam, typeof(Win32.WINDOWPOS));

				// A move request is forced to the origin, and a size request takes the parent's
				// client size when there is a parent, e.g. a 400 by 250 parent client area gives
				// cx 400 and cy 250.
				if ((wpos.flags & Win32.SWP_NOMOVE) == 0)
				{
					wpos.x = 0;
					wpos.y = 0;
					changedwpos = true;
				}

				if ((wpos.flags & Win32.SWP_NOSIZE) == 0)
				{
					IntPtr wndhd = Win32.GetParent(Handle);

					if (wndhd != IntPtr.Zero)
					{
						Win32.RECT cr;
						Win32.GetClientRect(wndhd, out cr);

						wpos.cx = cr.Width;
						wpos.cy = cr.Height;
						changedwpos = true;
					}
				}

				if (changedwpos)
				{
					// The structure is written back only when a field was changed, so a request
					// with both SWP_NOMOVE and SWP_NOSIZE set passes through untouched.
					Marshal.StructureToPtr(wpos, msg.LParam, true);
				}
			}
		}

	}
}
