 /*
  * Defines custom window messages for showing, hiding and minimizing panes and bars, and two
  * messages that deliver handles to a callback. The VisibleChangeWindowMessage subclasses differ
  * only in the name string that GetMessageName returns. Each passes the receiver handle and
  * handler unchanged to its base. RemoveControlledResizeWindowMessage and
  * HideReadingPaneWindowFromSBCLSMessage derive from CustomWindowMessage instead. They keep their
  * own handler and unpack wParam and lParam in ProcessMessage before calling it. Four names come
  * from ToString on members of WatchEngineMessages or SubclassMessages rather than from a literal.
  */
 using System;
 using System.Windows.Forms;
 using FenveRa.Extensions;

namespace FenveRa
{
    /// <summary>
    /// Show and hide pairs follow this same shape for the To-Do Bar, Word inspector preview,
    /// navigation pane, reading pane, bar and folder list. The handler goes untouched to the base,
    /// so only GetMessageName sets one apart from another.
    /// </summary>
    class ShowTodoBarMessage : VisibleChangeWindowMessage
    {
        public ShowTodoBarMessage(IntPtr receiverHandle, VisibleChangeWindow_EventHandler handler)
            : base(receiverHandle, handler)
        {
        }

        protected override string GetMessageName()
        {
            // Each class returns a different literal, so two of these classes never share a
            // message name.
            return "WM_OBDELIX_TODO_BAR_SHOW";
        }
    }

    class HideTodoBarMessage : VisibleChangeWindowMessage
    {
        public HideTodoBarMessage(IntPtr receiverHandle, VisibleChangeWindow_EventHandler handler)
            : base(receiverHandle, handler)
        {
        }

        protected override string GetMessageName()
        {
            return "WM_OBDELIX_TODO_BAR_HIDE";
        }
    }

    class WordInspectorPreviewOnMessage : VisibleChangeWindowMessage
    {
        public WordInspectorPreviewOnMessage(IntPtr receiverHandle, VisibleChangeWindow_EventHandler handler)
            : base(receiverHandle, handler)
        {
        }

        protected override string GetMessageName()
        {
            return "WM_OBDELIX_WORDINSPPREVIEW_ON";
        }
    }

    class WordInspectorPreviewOffMessage : VisibleChangeWindowMessage
    {
        public WordInspectorPreviewOffMessage(IntPtr receiverHandle, VisibleChangeWindow_EventHandler handler)
            : base(receiverHandle, handler)
        {
        }

        protected override string GetMessageName()
        {
            return "WM_OBDELIX_WORDINSPPREVIEW_OFF";
        }
    }

    class RemoveControlledResizeWindowMessage : CustomWindowMessage 
    {
        /// <summary>
        /// Stays null when the constructor receives null. ProcessMessage then throws instead of
        /// calling anything.
        /// </summary>
        private RemoveControlledResizeWindow_EventHandler _handler;
        public RemoveControlledResizeWindowMessage(IntPtr receiverHandle, RemoveControlledResizeWindow_EventHandler handler)
            : base(receiverHandle)
        {
            if (handler != null)
            {
                _handler = handler;
            }
        }

        /// <summary>
        /// Adds nothing to the base Dispose, and _handler is not cleared here.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        protected override string GetMessageName()
        {
            // Like the reading pane messages, the name comes from ToString on a member rather than
            // from a literal.
            return WatchEngineMessages.msgRemoveControlledResizeWindow.ToString();
        }

        /// <summary>
        /// wParam is the host window and lParam the emulated window over it; both are passed
        /// through as handles with no conversion.
        /// </summary>
        public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
        {
            // Both parameters reach the handler as raw handles. The method returns IntPtr.Zero
            // once the handler returns normally.
            IntPtr hostHandle = wParam;
            IntPtr emulateWindowHandle = lParam;
            if (_handler != null)
            {
                _handler(hostHandle, emulateWindowHandle);
            }
            else
            {
                // A message processed without a handler surfaces as an exception from
                // ProcessMessage rather than being ignored.
                throw new Exception("RemoveControlledResizeWindowMessage: handler does not set");
            }
            return IntPtr.Zero;
        }
    }

    /// <summary>
    /// A third state beside show and hide, used by the watchers in VisibleWatchObjects as the
    /// minimize message.
    /// </summary>
    class MinimizeTodoBarMessage : VisibleChangeWindowMessage
    {
        public MinimizeTodoBarMessage(IntPtr receiverHandle, VisibleChangeWindow_EventHandler handler)
            : base(receiverHandle, handler)
        {
        }

        protected override string GetMessageName()
        {
            return "WM_OBDELIX_TODO_BAR_MINIMIZE";
        }
    }

    class ShowNavigationPaneMessage : VisibleChangeWindowMessage
    {
        public ShowNavigationPaneMessage(IntPtr receiverHandle, VisibleChangeWindow_EventHandler handler)
            : base(receiverHandle, handler)
        {
        }

        protected override string GetMessageName()
        {
            return "WM_OBDELIX_NAVIGATION_PANE_SHOW";
        }
    }

    class HideNavigationPaneMessage : VisibleChangeWindowMessage
    {
        public HideNavigationPaneMessage(IntPtr receiverHandle, VisibleChangeWindow_EventHandler handler)
            : base(receiverHandle, handler)
        {
        }

        protected override string GetMessageName()
        {
            return "WM_OBDELIX_NAVIGATION_PANE_HIDE";
        }
    }

    class MinimizeNavigationPaneMessage : VisibleChangeWindowMessage
    {
        public MinimizeNavigationPaneMessage(IntPtr receiverHandle, VisibleChangeWindow_EventHandler handler)
            : base(receiverHandle, handler)
        {
        }

        protected override string GetMessageName()
        {
            return "WM_OBDELIX_NAVIGATION_PANE_MINIMIZE";
        }
    }

    class ShowReadingPaneMessage : VisibleChangeWindowMessage
    {
        public ShowReadingPaneMessage(IntPtr receiverHandle, VisibleChangeWindow_EventHandler handler)
            : base(receiverHandle, handler)
        {
        }

        protected override string GetMessageName()
        {
            // The name is the result of ToString on a SubclassMessages member, so renaming that
            // member changes this message's name.
            return SubclassMessages.msgReadingPaneShow.ToString();
        }
    }
    
    class HideReadingPaneMessage : VisibleChangeWindowMessage
    {
        public HideReadingPaneMessage(IntPtr receiverHandle, VisibleChangeWindow_EventHandler handler)
            : base(receiverHandle, handler)
        {
        }

        protected override string GetMessageName()
        {
            return SubclassMessages.msgReadingPaneHide.ToString();
        }
    }

    class ShowOutlookBarMessage : VisibleChangeWindowMessage
    {
        public ShowOutlookBarMessage(IntPtr receiverHandle, VisibleChangeWindow_EventHandler handler)
            : base(receiverHandle, handler)
        {
        }

        protected override string GetMessageName()
        {
            return "WM_OBDELIX_OUTLOOK_BAR_SHOW";
        }
    }

    class HideOutlookBarMessage : VisibleChangeWindowMessage
    {
        public HideOutlookBarMessage(IntPtr receiverHandle, VisibleChangeWindow_EventHandler handler)
            : base(receiverHandle, handler)
        {
        }

        protected override string GetMessageName()
        {
            return "WM_OBDELIX_OUTLOOK_BAR_HIDE";
        }
    }

    class ShowFolderListMessage : VisibleChangeWindowMessage
    {
        public ShowFolderListMessage(IntPtr receiverHandle, VisibleChangeWindow_EventHandler handler)
            : base(receiverHandle, handler)
        {
        }

        protected override string GetMessageName()
        {
            return "WM_OBDELIX_FOLDER_LIST_SHOW";
        }
    }

    class HideFolderListMessage : VisibleChangeWindowMessage
    {
        public HideFolderListMessage(IntPtr receiverHandle, VisibleChangeWindow_EventHandler handler)
            : base(receiverHandle, handler)
        {
        }

        protected override string GetMessageName()
        {
            return "WM_OBDELIX_FOLDER_LIST_HIDE";
        }
    }

    class HideReadingPaneWindowFromSBCLSMessage : CustomWindowMessage
    {
        /// <summary>
        /// A delegate field. Using += on the initially null field stores the given handler alone,
        /// so after construction it holds at most that one handler.
        /// </summary>
        private HideReadingPaneWindow_EventHandler _handler;
        public HideReadingPaneWindowFromSBCLSMessage(IntPtr receiverHandle, HideReadingPaneWindow_EventHandler handler)
            : base(receiverHandle)
        {
         
            if (handler != null)
            {
                _handler += handler;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        protected override string GetMessageName()
        {
            // Named through ToString on a SubclassMessages member, as with the reading pane show
            // and hide messages.
            return SubclassMessages.msgReadingPaneHideFromSbcls.ToString();
        }

        public override IntPtr ProcessMessage(IntPtr wParam, IntPtr lParam)
        {
            // wParam carries the window. lParam carries an integer window type, narrowed from
            // IntPtr to int before the handler call.
            IntPtr window = wParam;
            int windowType = (int)lParam;
            if (_handler != null)
            {
                _handler(window, windowType);
            }
            else
            {
                // As in the resize message, a missing handler ends processing with an exception.
                // No zero result is returned in that case.
                throw new Exception("HideReadingPaneWindowMessage: handler does not set");
            }
            return IntPtr.Zero;
        }
    }
}
