namespace FenveRa.Extensions
{
    /// <summary>
    /// Get-message hook for the word-processor host; it only binds its parent.
    /// </summary>
    internal class ADXWDGetMessageHook: OBDELIXGetMessageHook
    {
        public ADXWDGetMessageHook(ADXWDHook parent): base()
        {                        
            fParent = parent;
        }
    }
}
