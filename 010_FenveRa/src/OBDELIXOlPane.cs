namespace FenveRa
{
    /// <summary>Outlook's explorer panes, as Explorer.IsPaneVisible takes them.</summary>
    public enum OBDELIXOlPane
    {
        olOutlookBar = 1,
        olFolderList = 2,
        olPreview = 3,
        olNavigationPane = 4,
        olToDoBar = 5
    }
}
