namespace FenveRa.Extensions
{
    /// <summary>
    /// Keyboard hook for the word-processor host; it only binds its parent.
    /// </summary>
    internal class ADXWDKeyboardHook: OBDELIXKeyboardHook
    {
        public ADXWDKeyboardHook(ADXWDHook parent) : base()
        {                        
            fParent = parent;
        }
    }
}
