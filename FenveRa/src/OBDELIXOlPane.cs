namespace FenveRa
{
    /// <summary>Outlook's explorer panes, as Explorer.IsPaneVisible takes them.</summary>
    public enum OBDELIXOlPane
    {
    }
}
