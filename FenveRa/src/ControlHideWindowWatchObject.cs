/*
 * Watches a window and reports when it stops being shown. On each DoExecute call, if the watched
 * window no longer exists or is hidden, it synchronously sends msgWindowEngineHide to the receiver
 * window, with the window handle as wParam and the item type as lParam. A zero reply ends the
 * watch. When the item type is OBDELIXWindowItem.OlWordEditor, msgWordEditorHide is also posted
 * before the watch stops. A non-zero reply leaves the watch running, so the hide notice is sent
 * again on the next call while the window is still inactive.
 */
using System;
using System.Windows.Forms;
using FenveRa.Extensions;

namespace FenveRa
{
	internal class ControlHideWindowWatchObject : HostHandleWatchObject
	{
		private IntPtr _windowHandle		= IntPtr.Zero;
        /// <summary>
        /// Item type code. It is passed unchanged as lParam in both notifications and is compared
        /// with OBDELIXWindowItem.OlWordEditor.
        /// </summary>
        private int _itemType;
		private IntPtr _receiverWindowHandle	= IntPtr.Zero;


		public IntPtr WindowHandle
		{
			get{return _windowHandle;}
		}
        public int ItemType
        {
            get { return _itemType; }
        }
        public IntPtr ReceiverWindowHandle
		{
			get{return _receiverWindowHandle;}
		}

		public ControlHideWindowWatchObject(IntPtr hostHandle, IntPtr windowHandle, int itemType, IntPtr receiverWindowHandle)
		{
            this.hostHandle = hostHandle;
			this._windowHandle			= windowHandle;
			this._itemType				= itemType;
			this._receiverWindowHandle	= receiverWindowHandle;
		}
        #region Overrides
		protected override void DoExecute(int Message)
		{
            bool needStopWatch = false;
            // A destroyed window and a window that still exists but is hidden are treated the same
            // way.
            bool active = WindowsAPI.IsWindow(this.WindowHandle) && WindowsAPI.IsWindowVisible(WindowHandle);
			if (!active)
			{
                Log.AddMessage("ControlHideWindowWatchObject SendMessage");
                int res = (int)WindowsAPI.SendMessage(ReceiverWindowHandle, (int)WatchEngineMessages.msgWindowEngineHide , WindowHandle, (IntPtr)_itemType);
                // Only a zero reply sets needStopWatch. Any other value leaves StopWatch
                // untouched.
                if (res == 0)
                {
                    Log.AddMessage("ControlHideWindowWatchObject res == 0");
                    needStopWatch = true;
                }
                else 
                {
                    Log.AddMessage("ControlHideWindowWatchObject res != 0");
                }
			}
            if (needStopWatch)
            {
                if (_itemType == (int)OBDELIXWindowItem.OlWordEditor)
                {
                    // This message is posted, so it is queued without waiting for the receiver. It
                    // is issued before StopWatch is set.
                    WindowsAPI.PostMessage(ReceiverWindowHandle, (int)WatchEngineMessages.msgWordEditorHide, WindowHandle, (IntPtr)_itemType);
                    Log.AddMessage("post the msgWordEditorHide message");
                }

                Log.AddMessage("ControlHideWindowWatchObject this.StopWatch = true");
                this.StopWatch = true;
            }
        }
        #endregion
	}
}
