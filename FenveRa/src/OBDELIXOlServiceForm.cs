namespace FenveRa
{
    /// <summary>
    /// Header-only form the manager shows in a reading-pane, folder-view or inspector region whose
    /// client area an item's form replaces.
    /// </summary>
    internal class OBDELIXOlServiceForm : OBDELIXForm
    {
        internal override bool IsClientLayout
        {
            get { return true; }
        }
    }
}
