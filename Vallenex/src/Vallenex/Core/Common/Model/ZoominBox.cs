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
        Other,

        // Names the rest of the code uses for the same boxes: Inbox/Normal/Undefined is Priority (no
        // follow-up flag), Later/Keep is Think (flagged), and the dashboard's upper-case keys.
        Inbox = Priority,
        Normal = Priority,
        Undefined = Priority,
        Later = Think,
        Keep = Think,
        PRIORITY = Priority,
        THINK = Think,
        DONE = Done,
        LASTREAD = Other
    }
}
