namespace FenveRa.Extensions
{
    /// <summary>
    /// Get-message hook for the mail host; it only binds its parent.
    /// </summary>
    internal class ADXOLGetMessageHook: OBDELIXGetMessageHook
    {
        public ADXOLGetMessageHook(ADXOLHook parent): base()
        {                        
            fParent = parent;
        }
    }
}
