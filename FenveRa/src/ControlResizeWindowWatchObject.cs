/*
 * Keeps an emulate window informed of a watched window's screen rectangle. Each DoExecute call
 * checks whether the watched window exists. While it does, the call marks it as found and calls
 * SendSizeToEmulateWindow, which sends msgWMIPosChange only when the width or height differs from
 * the last rectangle sent. Once a window that was seen earlier is gone, it sends
 * msgRemoveControlledResizeWindow to the receiver with the host and emulate handles, then stops
 * the watch. A window that has never existed keeps the watch alive indefinitely.
 */
using System;
using System.Windows.Forms;
using FenveRa.Extensions;

namespace FenveRa
{
	internal class ControlResizeWindowWatchObject : HostHandleWatchObject
	{
        private IntPtr _emulateWindowHandle = IntPtr.Zero;
        private IntPtr _windowHandle = IntPtr.Zero;
        private IntPtr _receiverWindowHandle = IntPtr.Zero;

        /// <summary>
        /// Set the first time the watched window exists and never cleared here. It separates "not
        /// created yet" from "destroyed".
        /// </summary>
        private bool _wasFoundWindowHandle;

		public bool WasFoundWindowHandle
		{
			get
			{
				return _wasFoundWindowHandle;
			}
		}

		public IntPtr EmulateWindowHandle
		{
			get
			{
				return _emulateWindowHandle;
			}
		}
		
		public IntPtr WindowHandle
		{
			get
			{
				return _windowHandle;
			}
		}

		public IntPtr ReceiverWindowHandle
		{
			get
			{
				return _receiverWindowHandle;
			}
		}

        /// <summary>
        /// Starts as an empty rectangle, so the first call with a window of nonzero width or height
        /// always sends a message.
        /// </summary>
        private WindowsAPI.RECT priorWindowRect = new WindowsAPI.RECT();
		public ControlResizeWindowWatchObject(IntPtr hostHandle, IntPtr emulateWindowHandle, IntPtr windowHandle, IntPtr receiverWindowHandle)
		{
            this.hostHandle = hostHandle;
			this._emulateWindowHandle		= emulateWindowHandle;
			this._windowHandle				= windowHandle;
			this._receiverWindowHandle		= receiverWindowHandle;
		}
        #region Overrides
		protected override void DoExecute(int Message)
		{
			bool isWindow = WindowsAPI.IsWindow(this.WindowHandle);
			if (isWindow)
			{
				this._wasFoundWindowHandle = true;
				SendSizeToEmulateWindow(true);
			}

			if (!isWindow && this.WasFoundWindowHandle)
			{
				this.NotifyRemoveControlledResizeWindow();
				this.StopWatch = true;
			}
		}

        /// <summary>
        /// Does nothing unless both windows exist. The flag chooses between posting (asynchronous)
        /// and sending (waits for the emulate window). DoExecute always posts.
        /// </summary>
        public void SendSizeToEmulateWindow(bool PostMessage)
        {
            if (WindowsAPI.IsWindow(this.WindowHandle) && WindowsAPI.IsWindow(EmulateWindowHandle))
            {
                WindowsAPI.RECT winRect = new WindowsAPI.RECT();
                WindowsAPI.GetWindowRect(this.WindowHandle, out winRect);

                // Left and Top are packed into the high and low halves, as are Right and Bottom.
                // For example, Left 2 and Top 3 give (2 << 16) + 3.
                int activeViewLocation = (winRect.Left << 16) + winRect.Top;
                // These are the Right and Bottom coordinates, not width and height. For example,
                // Right 800 and Bottom 600 give 800*65536+600 = 52429400.
                int activeViewSize = (winRect.Right << 16) + winRect.Bottom;

                // Only a size change triggers a message, not a move. For example, a window going
                // from (0,0,100,50) to (10,10,110,60) keeps width 100 and height 50, so nothing is
                // sent.
                if ((winRect.Right - winRect.Left != priorWindowRect.Right - priorWindowRect.Left) ||
                    (winRect.Bottom - winRect.Top != priorWindowRect.Bottom - priorWindowRect.Top))
                {
                    if (PostMessage)
                    {
                        // The rectangle is cached before the message goes out, so the next
                        // comparison is made against what was just reported.
                        priorWindowRect = winRect;
                        WindowsAPI.PostMessage(EmulateWindowHandle, (int)SubclassMessages.msgWMIPosChange, (IntPtr)activeViewLocation,
                                                (IntPtr)activeViewSize);
                    }
                    else
                    {
                        priorWindowRect = winRect;
                        WindowsAPI.SendMessage(EmulateWindowHandle, (int)SubclassMessages.msgWMIPosChange, (IntPtr)activeViewLocation,
                                                (IntPtr)activeViewSize);
                    }
                }

            }
        }
        #endregion
		#region METHODS
		/// <summary>
		/// Sent synchronously, so the receiver handles the removal before DoExecute sets StopWatch.
		/// </summary>
		private void NotifyRemoveControlledResizeWindow()
		{
			WindowsAPI.SendMessage(this.ReceiverWindowHandle, (int)WatchEngineMessages.msgRemoveControlledResizeWindow, this.HostHandle, this.EmulateWindowHandle);
		}
		#endregion
	}
}
