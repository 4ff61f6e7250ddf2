/*
 * Declares three single-bit flags, so AddToTotalCount | AddToEMailList equals 5.
 */
using System;

namespace BelvoNor.Model
{
    [Flags]
    public enum VallenexBoxFilterMask
    {
        None = 0,

        AddToTotalCount = 1 << 0,
        AddToStackCount = 1 << 1,
        AddToEMailList = 1 << 2
    }
}
