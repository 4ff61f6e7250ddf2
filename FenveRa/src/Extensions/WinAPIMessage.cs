/*
 * Pairs a window message name with its numeric ID and wraps sending and posting that message. The
 * ID either comes from RegisterWindowMessage, looked up by the name, or is given directly. An
 * implicit int conversion lets an instance stand in wherever a message number is expected.
 */
using System;

namespace FenveRa.Extensions
{


    internal class WinAPIMessage
    {
        private int _messageID;
        private string _messageName = string.Empty;

        public WinAPIMessage(string MessageName)
        {
            _messageName = MessageName;

            // RegisterWindowMessage gives the same ID for the same string in every process of the
            // session. It returns 0 on failure, and that value would be stored and logged as is.
            _messageID = (int)WindowsAPI.RegisterWindowMessage(_messageName);
            Log.AddSystemInfo(string.Format("Registered message {0}={1} ", _messageName, _messageID));
        }

        public WinAPIMessage(string MessageName, int ID)
        {
            _messageName = MessageName;
            _messageID = ID;
        }

        public override string ToString()
        {
            return this._messageName;
        }

        public string Name
        {
            get
            {
                return this._messageName;
            }
        }
        /// <summary>
        /// Converting a null reference throws NullReferenceException, because the field is read
        /// directly.
        /// </summary>
        public static implicit operator Int32(WinAPIMessage message)
        {
            return message._messageID;
        }

        public bool CheckMessageResult(IntPtr WindowHandle, IntPtr wParam, IntPtr lParam, Int32 resultValue)
        {
            // SendMessage blocks until the target window has handled the message, and then its
            // result is compared with resultValue.
            IntPtr result = WindowsAPI.SendMessage(WindowHandle, this._messageID, wParam, lParam);
            return ((int)result == resultValue);
        }

        public IntPtr SendMessage(IntPtr WindowHandle, IntPtr wParam, IntPtr lParam)
        {
            return WindowsAPI.SendMessage(WindowHandle, this._messageID, wParam, lParam);
        }

        public void PostMessage(IntPtr WindowHandle, IntPtr wParam, IntPtr lParam)
        {
            // PostMessage queues the message and returns at once, and its return value is
            // discarded here.
            WindowsAPI.PostMessage(WindowHandle, this._messageID, wParam, lParam);
        }
    }
}
