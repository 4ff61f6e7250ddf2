namespace Vallenex.Core.Common.Model
{
    /// <summary>
    /// This enum defines zoomin boxes 
    /// </summary>
    public enum ZoominBox
    {
        /// <summary>
        /// Priority box.
        /// </summary>
        Priority,

        /// <summary>
        /// Done box
        /// </summary>
        Done,

        /// <summary>
        /// Think box 
        /// </summary>
        Think,

        /// <summary>
        /// Other box
        /// </summary>
        Other
    }
}
