namespace FenveRa.Extensions
{
    /// <summary>
    /// Keyboard hook for the mail host; it only binds its parent.
    /// </summary>
    internal class ADXOLKeyboardHook: OBDELIXKeyboardHook
    {
        public ADXOLKeyboardHook(ADXOLHook parent) : base()
        {                        
            fParent = parent;
        }
    }
}
