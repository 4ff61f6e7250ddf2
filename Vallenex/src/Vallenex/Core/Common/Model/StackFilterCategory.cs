using System;

namespace Vallenex.Core.Common.Model
{
    /// <summary>
    /// This entity defines the stack filter status, i.e. if a stack is filtered by categories
    /// </summary>
    [Flags]
    public enum StackFilterCategory
    {
        /// <summary>
        /// Nothing to transfer over
        /// </summary>
        None = 0,

        /// <summary>
        /// Only VIPs should be transferred.
        /// </summary>
        VIP = 1 << 0,

        /// <summary>
        /// Only companies should be transferred.
        /// </summary>
        Company = 1 << 1,

        /// <summary>
        /// Only content should be transfered.
        /// </summary>
        About = 1 << 2
    }
}
