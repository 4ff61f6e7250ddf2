/*
 * Hosts a hidden window that is a child of the desktop and hands registered custom window messages
 * to the CustomWindowMessage objects added to it. Callers add handlers with
 * AddReceiverCustomMessage, and other windows send messages to this window's handle. WndProc
 * checks whether a message's ID belongs to any stored handler. If it does, it runs every matching
 * handler in list order. Any other message goes to the default NativeWindow handling. The Execute
 * flag blocks re-entry while a handler runs, and handlers whose StopProcess is set are disposed
 * and dropped from the list after each dispatch.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
    internal class ADXXReceiverWindow : NativeWindow, IDisposable
    {
        public ADXXReceiverWindow(string caption)
        {
            CreateParams createstruct = new CreateParams();
            createstruct.Parent = WindowsAPI.GetDesktopWindow();
            // The style has only WS_CHILD and not WS_VISIBLE, so the window is created hidden.
            createstruct.Style = WindowsAPI.WS_CHILD;
            createstruct.Caption = caption;

            this.CreateHandle(createstruct);
            // Messages that arrive during CreateHandle see a null list in IsRegisteredMessage and go
            // to base.WndProc.
            this.customMessages = new ArrayList();
            // If CreateHandle produced no window, both names stay empty instead of querying a zero
            // handle.
            if (Handle != IntPtr.Zero)
            {
                // The names are read back from the created window, so they reflect what the system
                // actually stored.
                this.ReceiverClassName = WindowsAPI.GetClassName(this.Handle);
                this.ReceiverWindowName = WindowsAPI.GetWindowText(this.Handle);
            }
            else
            {
                this.ReceiverClassName = string.Empty;
                this.ReceiverWindowName = string.Empty;
            }
        }

        public void Dispose()
        {
            // Null slots are skipped. Once the list is set to null, IsRegisteredMessage reports
            // nothing as registered, so every later message falls through to base.WndProc.
            for (int i = 0; i < this.customMessages.Count; i++)
            {
                if (this.customMessages[i] != null)
                    ((CustomWindowMessage)(this.customMessages[i])).Dispose();
            }
            this.customMessages.Clear();
            this.customMessages = null;
        }

        public bool Exists(System.Type customWindowMessageType)
        {
            for (int i = 0; i < this.customMessages.Count; i++)
            {
                // This is an exact runtime-type match, so an instance of a subclass does not count
                // as the given type.
                if (this.customMessages[i].GetType() == customWindowMessageType)
                    return true;
            }
            return false;
        }
        public void AddReceiverCustomMessage(CustomWindowMessage customWindowMessage)
        {
            if (customWindowMessage == null)
                return;

            // Duplicates are allowed: two handlers with the same MessageID both run for one
            // message, and the second one's result is the one left in m.Result.
            this.customMessages.Add(customWindowMessage);
        }

        /// <summary>
        /// This is true only while a handler's ProcessMessage is running inside WndProc.
        /// </summary>
        internal bool Execute
        {
            get
            {
                return this._execute;
            }

            set
            {
                this._execute = value;
            }
        }

        private bool IsRegisteredMessage(int Msg)
        {
            bool registered = false;

            if (this.customMessages != null)
            {
                // The scan does not stop at the first match; the result is only whether any
                // handler's MessageID equals Msg.
                for (int i = 0; i < this.customMessages.Count; i++)
                {
                    if (((CustomWindowMessage)(this.customMessages[i])).MessageID == Msg)
                        registered = true;
                }
            }

            return registered;
        }

        protected override void WndProc(ref Message m)
        {
            if (this.IsRegisteredMessage(m.Msg))
            {
                // A registered message that arrives while a handler is still running gets the
                // result 10 (NoRealized) and runs no handler. This happens, for example, when a
                // handler synchronously sends one to this window.
                if (this.Execute)
                {
                    m.Result = (IntPtr)NoRealized;
                    return;
                }

                this.LastExecutedMessage = m.Msg;

                // Every entry with a matching ID runs, so m.Result ends up holding the last
                // matching handler's return value.
                for (int i = 0; i < customMessages.Count; i++)
                {
                    if (((CustomWindowMessage)this.customMessages[i]).MessageID == m.Msg)
                    {
                        try
                        {
                            this.Execute = true;
                            m.Result = ((CustomWindowMessage)this.customMessages[i]).ProcessMessage(m.WParam, m.LParam);
                        }
                        finally
                        {
                            // The finally clears the flag even when ProcessMessage throws, so
                            // later messages are not all answered with NoRealized.
                            this.Execute = false;
                        }
                    }
                    // StopProcess is checked on every entry during a dispatch, not only on the
                    // entries that matched this message.
                    if (((CustomWindowMessage)this.customMessages[i]).StopProcess)
                    {
                        ((CustomWindowMessage)this.customMessages[i]).Dispose();
                        this.customMessages[i] = null;
                        this.customMessages.RemoveAt(i);
                        // This step back keeps the next entry from being skipped. With entries A,
                        // B, C, if A is removed at i=0, B shifts to index 0, i becomes -1, and the
                        // loop increment brings it back to 0.
                        --i;
                    }
                }
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        internal string ReceiverClassName = string.Empty;
        internal string ReceiverWindowName = string.Empty;
        /// <summary>
        /// This is the result returned for a registered message that arrives while another handler
        /// is executing.
        /// </summary>
        private const int NoRealized = 10;
        private ArrayList customMessages;
        private bool _execute;
        private int LastExecutedMessage;
    }
}
