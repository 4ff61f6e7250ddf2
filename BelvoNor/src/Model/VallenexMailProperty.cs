using System;
namespace BelvoNor.Model
{
    /// <summary>
    /// Bit set of mail properties; All is Int32.MaxValue, so it covers every bit below the sign
    /// bit, including ones added later.
    /// </summary>
    [Flags]
    public enum ZoominMailProperty
    {
        None = 0,

        /// <summary>
        /// Inbox, Other or Browse
        /// </summary>
        Box = 1 << 0,

        /// <summary>
        /// Read/UnRead 
        /// </summary>
        IsRead = 1 << 1,

        StackEvalChecksum = 1 << 2,
        StackMembership = 1 << 3,

        All = Int32.MaxValue,
    }
}
