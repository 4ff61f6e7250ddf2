/*
 * Attaches to an existing native window and keeps a child pane window, built from the WPF element
 * passed to the constructor, covering that window's client area except for a strip at the bottom.
 * After the window's own message handling, each WM_SIZE moves the child back to the top-left
 * corner and gives it the new client width and the client height minus BottomMargin. ReleaseHandle
 * disposes the child before the window is let go. Helper checks can recognise a window by its
 * class name or by its control id.
 */
using System;
using System.Windows.Forms;
using System.Windows;
using NO = NetOffice.OutlookApi;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;

namespace BelvoNor
{
	public class MsoCommandBar : NativeWindow
	{
		public const int LeftMargin = 0;
		public const int TopMargin = 0;
		public const int RightMargin = 0;
		/// <summary>
		/// Pixels left uncovered at the bottom of the client area by every sizing method; a client
		/// area 300 high gives a child 297 high.
		/// </summary>
		public const int BottomMargin = 3;

		/// <summary>
		/// Child pane kept in step with this window; while it is null, WM_SIZE does nothing extra,
		/// and ReleaseHandle disposes and clears it.
		/// </summary>
		private VallenexPaneClient _client;
		private UIElement _wpfcontent;

		public MsoCommandBar(UIElement wpfcontent)
		{
			_wpfcontent = wpfcontent;
		}

		protected override void OnHandleChange()
		{
			base.OnHandleChange();
			if (this.Handle != IntPtr.Zero)
			{
				foreach (IntPtr childhWnd in Win32.EnumChildWindows(this.Handle))
				{
				}
			}
		}

		/// <summary>
		/// Disposes the child pane before the base release so the child is torn down while this
		/// window is still attached.
		/// </summary>
		public override void ReleaseHandle()
		{
			if (_client != null)
			{
				_client.Dispose();
				_client = null;
			}

			if (this.Handle != IntPtr.Zero)
			{
				foreach (IntPtr childhWnd in Win32.EnumChildWindows(this.Handle))
				{
				}
			}

			base.ReleaseHandle();
		}

		protected override void WndProc(ref Message msg)
		{
			// The default handling runs first so the window has taken its new size before the
			// child is fitted to it.
			base.WndProc(ref msg);

			if (_client != null)
			{
				const int WM_SIZE = 0x0005;
				if (msg.Msg == WM_SIZE)
				{
					UpdateClientPosition();
				}
			}

		}

		#region Private Methods

		/// <summary>
		/// Builds the child at 0,0, as wide as the client area and BottomMargin shorter than it,
		/// parented to this window; any exception from construction or CreateControl is swallowed
		/// and null is returned.
		/// </summary>
		private VallenexPaneClient CreatePaneClient()
		{
			Win32.RECT srect;
			Win32.GetClientRect(this.Handle, out srect);

			CreateParams cp = new CreateParams();
			cp.Caption = "VallenexPaneClient";
			cp.ClassName = null;
			cp.X = 0;
			cp.Y = 0;
			cp.Width = srect.right;
			cp.Height = srect.bottom - BottomMargin;
			cp.Parent = Handle;
			cp.Style = 0x56C40000; // WS_CHILD | WS_VISIBLE | WS_CLIPSIBLINGS | WS_CLIPCHILDREN | WS_CAPTION | WS_THICKFRAME

			try
			{
				VallenexPaneClient client = new VallenexPaneClient(cp, _wpfcontent);
				client.CreateControl();
				return client;
			}
			catch (Exception ex)
			{
				ObjectHelper.NOOP(ex);
				return null;
			}
		}

		/// <summary>
		/// Needs _client to be non-null; the client rectangle starts at 0,0, so its right and
		/// bottom are the width and height, e.g. right 500 and bottom 200 give a 500 by 197 child.
		/// </summary>
		private void UpdateClientPosition()
		{
			Win32.RECT wsrect;
			Win32.GetClientRect(this.Handle, out wsrect);

			var newwidth = wsrect.right;
			var newheight = wsrect.bottom - BottomMargin;

			Win32.MoveWindow(_client.Handle, LeftMargin, TopMargin, newwidth, newheight, false);
		}

		/// <summary>
		/// Applies the same size rule as UpdateClientPosition to any window handle, measured
		/// against this window's client area.
		/// </summary>
		private void SizeToClient(IntPtr hWnd)
		{
			Win32.RECT crect;
			Win32.GetClientRect(this.Handle, out crect);

			var newwidth = crect.right;
			var newheight = crect.bottom - BottomMargin;

			Win32.MoveWindow(hWnd, LeftMargin, TopMargin, newwidth, newheight, false);
		}

		/// <summary>
		/// True only when the handle is non-zero, the class lookup succeeds and the class name
		/// equals "MsoWorkPane" by a case-sensitive string.Compare.
		/// </summary>
		private bool IsMsoWorkPane(IntPtr hWnd)
		{
			if (hWnd == IntPtr.Zero) return false;

			string className;
			if (Win32.GetWindowClass(hWnd, out className) == false) return false;
			if (string.Compare(className, "MsoWorkPane") != 0) return false;
			return true;
		}

		/// <summary>
		/// Recognises the window by its control id, read through GWL_ID, being exactly 4096, not by
		/// its class name.
		/// </summary>
		private bool IsVallenexPaneClient(IntPtr hWnd)
		{
			if (hWnd == IntPtr.Zero) return false;

			const int GWL_ID = -12;
			int winid = Win32.GetWindowLong(hWnd, GWL_ID);
			if (winid != 4096) return false;

			return true;
		}

		#endregion

	}
}
