namespace FenveRa.Extensions
{
    /// <summary>Explorer panes whose forms are hidden or deleted together when the pane goes.</summary>
    internal enum OBDELIXOlExplorerLayoutGroups
    {
        NavigationPane,
        OutlookBar,
        ReadingPane,
        TodoBar
    }
}
