namespace FenveRa
{
    /// <summary>The folders collection an OBDELIXOlFolder names; nothing creates one.</summary>
    internal sealed class OBDELIXOlFolders
    {
    }
}
