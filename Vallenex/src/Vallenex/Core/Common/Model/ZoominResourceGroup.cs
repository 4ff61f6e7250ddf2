namespace Vallenex.Core.Common.Model
{
    /// <summary>
    /// This enum defines zoomin tiles groups (tiles).
    /// </summary>
    public enum ZoominResourceGroup
    {
        /// <summary>
        /// Company is 0, so it is the default for unset fields.
        /// </summary>
        Company,

        People,

        About,

        Folder,

        Stack = Company,
        Directory = People,
        Resource = About,
        Undefined
    }
}
