/*
 * A custom window message that hands a reading-pane move to a delegate. ProcessMessage reads
 * wParam as the window handle and lParam as an OBDELIXOlReadingPaneLayout value. It calls the
 * handler with the fixed item type ObdelixItemType.OlReadingPane. A null handler is not stored,
 * and processing a message without a handler throws.
 */
using System;
using FenveRa.Extensions;

namespace FenveRa
{
    internal class MoveReadingPaneWindowMessage : CustomWindowMessage
    {
        private MoveReadingPaneWindow_EventHandler _handler;

        public MoveReadingPaneWindowMessage(IntPtr receiverHandle, MoveReadingPaneWindow_EventHandler handler)
            : base(receiverHandle)
        {
            if (handler != null)
            {
                // Adding to a null delegate field simply stores the handler.
                _handler += handler;
            }
        }

        #region IDisposable Members

        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion

        #region Overrides
        protected override string GetMessageName()
        {
            return "WM_NET_MoveReadingPaneWindowMessage";
        }

        public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
        {
            IntPtr hWnd = wParam;
            // The pointer is narrowed to int and then cast to the enum. The sender passes the
            // layout value this way as lParam.
            OBDELIXOlReadingPaneLayout existingLayout = (OBDELIXOlReadingPaneLayout)(int)lParam;
            if (_handler != null)
            {
                // The item type is always OlReadingPane, whatever window sent the message.
                _handler(hWnd, (int)ObdelixItemType.OlReadingPane, existingLayout);
            }
            else
            {
                throw new Exception("MoveReadingPaneWindowMessage: handler does not set");
            }

            return IntPtr.Zero;
        }
        #endregion
    }
}
