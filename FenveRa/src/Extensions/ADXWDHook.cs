namespace FenveRa.Extensions
{
    /// <summary>
    /// Implements Word application hook.
    /// </summary>
    internal class ADXWDHook: OBDELIXCustomHostHook
    {        
        /// <summary>
        /// Creates each hook unless its registry setting turns it off. No host handle is kept for
        /// this host.
        /// </summary>
        public ADXWDHook(int AHostVersion)
        {
            hostVersion = (OBDELIXHostVersion)AHostVersion;
            hostType = OBDELIXHostType.Word;

            if (!RegistrySettings.DisableWndProcHook)
            {
                messageHook = new ADXWDMessageHook(this);
            }
            if (!RegistrySettings.DisableRetWndProcHook)
            {
                messageRetHook = new ADXWDMessageRetHook(this);
            }
            if (!RegistrySettings.DisableGetMessageHook)
            {
                getMessageHook = new ADXWDGetMessageHook(this);
            }
            if (!RegistrySettings.DisableKeyboardHook)
            {
                keyboardHook = new ADXWDKeyboardHook(this);
            }
            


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
                          keyboardHook = new ADXWDKeyboardHook(this);
                          }
                          break;
                     case OBDELIXEnabledHooks.callWndProc:
                          if (messageHook == null)
                          {
                          messageHook = new ADXWDMessageHook(this);
                          }
                          break;
                     case OBDELIXEnabledHooks.getMessage:
                          if (getMessageHook == null)
                          {
                          getMessageHook = new ADXWDGetMessageHook(this);
                          }
                          break;
                     case OBDELIXEnabledHooks.retWndProc:
                          if (messageRetHook == null)
                          {
                          messageRetHook = new ADXWDMessageRetHook(this);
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
