using System;
using System.Collections.Generic;

namespace FenveRa.Extensions
{
    /// <summary>
    /// Implements Excel application hook.
    /// </summary>
    internal class ADXXLHook : OBDELIXCustomHostHook
    {
        private IntPtr hostHandle = IntPtr.Zero;

        public ADXXLHook(int AHostVersion, IntPtr AHostHandle)
        {
            hostHandle = AHostHandle;
            hostVersion = (OBDELIXHostVersion)AHostVersion;
            hostType = OBDELIXHostType.Excel;

            if (!RegistrySettings.DisableWndProcHook)
            {
                messageHook = new ADXXLMessageHook(AHostHandle, this);
            }
            if (!RegistrySettings.DisableRetWndProcHook)
            {
                messageRetHook = new ADXXLMessageRetHook(this);
            }
            if (!RegistrySettings.DisableGetMessageHook)
            {
                getMessageHook = new ADXXLGetMessageHook(this);
            }
            if (!RegistrySettings.DisableKeyboardHook)
            {
                keyboardHook = new ADXXLKeyboardHook(AHostHandle, this);
            }                       
                     
        }

        private ObdelixXLCellEventHandler BeforeCellEditEvent;
        /// <summary>
        /// Lock-free add: the delegate is swapped by compare-exchange and the loop retries if
        /// another thread changed the field in between.
        /// </summary>
        public event ObdelixXLCellEventHandler BeforeCellEdit
        {
            add
            {
                ObdelixXLCellEventHandler handler =
                this.BeforeCellEditEvent;
                ObdelixXLCellEventHandler handler2;
                do
                {
                    handler2 = handler;
                    ObdelixXLCellEventHandler value2 =
                    (ObdelixXLCellEventHandler)Delegate.
                    Combine(handler2, value);
                    handler =
                        System.Threading.Interlocked.CompareExchange
                        <ObdelixXLCellEventHandler>
                        (
                            ref this.BeforeCellEditEvent, value2, handler2);
                } while (handler != handler2);
            }
            // Same retry loop as add. Removing a handler that is absent leaves the list unchanged.
            remove
            {
                ObdelixXLCellEventHandler handler =
                this.BeforeCellEditEvent;
                ObdelixXLCellEventHandler handler2;
                do
                {
                    handler2 = handler;
                    ObdelixXLCellEventHandler value2 = (
                    ObdelixXLCellEventHandler)Delegate.
                    Remove(handler2, value);
                    handler =
                        System.Threading.Interlocked.CompareExchange
                        <ObdelixXLCellEventHandler>
                        (
                            ref this.BeforeCellEditEvent,
                            value2, handler2);
                } while (handler != handler2);
            }
        }
        private ObdelixXLCellEventHandler AfterCellEditEvent;
        public event ObdelixXLCellEventHandler AfterCellEdit
        {
            add
            {
                ObdelixXLCellEventHandler handler =
                this.AfterCellEditEvent;
                ObdelixXLCellEventHandler handler2;
                do
                {
                    handler2 = handler;
                    ObdelixXLCellEventHandler value2 =
                    (ObdelixXLCellEventHandler)Delegate.
                    Combine(handler2, value);
                    handler =
                    System.Threading.Interlocked.CompareExchange
                    <ObdelixXLCellEventHandler>
                    (
                        ref this.AfterCellEditEvent, value2, handler2);
                } while (handler != handler2);
            }
            remove
            {
                ObdelixXLCellEventHandler handler =
                this.AfterCellEditEvent;
                ObdelixXLCellEventHandler handler2;
                do
                {
                    handler2 = handler;
                    ObdelixXLCellEventHandler value2 = (
                    ObdelixXLCellEventHandler)Delegate.
                    Remove(handler2, value);
                    handler =
                        System.Threading.Interlocked.CompareExchange
                        <ObdelixXLCellEventHandler>
                        (
                            ref this.AfterCellEditEvent,
                            value2, handler2);
                } while (handler != handler2);


            }
        }


        /// <summary>
        /// Called from the message hook when a cell edit starts. Does nothing when no handler is
        /// attached.
        /// </summary>
        internal void DoBeforeCellEdit()
        {
            if (this.BeforeCellEditEvent != null)
                this.BeforeCellEditEvent();
        }

        /// <summary>
        /// Called when focus shows the cell edit has ended. Does nothing when no handler is
        /// attached.
        /// </summary>
        internal void DoAfterCellEdit()
        {
            if (this.AfterCellEditEvent != null)
                this.AfterCellEditEvent();
        }


        
         /// <summary>
         /// Allows to customize using of a specific hook.
         /// </summary>
         ///<param name="hookID">type of the hook to enable/disable</param>
         ///<param name="enable">create(true)/destroy(false) the selected custom hook</param>
         internal override 
         void EnableHooks(OBDELIXEnabledHooks hookID, bool enable)
         {
            // Enabling never replaces an existing hook. Disabling is left to the base class.
            if (enable)
            {
                  switch (hookID)
                  {
                     case OBDELIXEnabledHooks.keyboard:
                          if (keyboardHook == null)
                          {
                          keyboardHook = new ADXXLKeyboardHook(hostHandle,this);
                          }
                          break;
                     case OBDELIXEnabledHooks.callWndProc:
                          if (messageHook == null)
                          {
                          // Created with a zero host handle, unlike the constructor, which passes
                          // the stored host handle.
                          messageHook = new ADXXLMessageHook(IntPtr.Zero, this);
                          }
                          break;
                     case OBDELIXEnabledHooks.retWndProc:
                          if (messageRetHook == null)
                          {
                          messageRetHook = new ADXXLMessageRetHook(this);
                          }
                          break;
                     case OBDELIXEnabledHooks.getMessage:
                          if (this.getMessageHook == null)
                          {
                          // The getMessage case builds ADXXLGetMessageHook, as the
                          // constructor does.
                          this.getMessageHook = new ADXXLGetMessageHook(this);
                          }
                          break;
                  }
            }
            else
            {
               base.EnableHooks(hookID, enable);
            }
         }
    }
}
