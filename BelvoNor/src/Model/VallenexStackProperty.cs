/*
 * Declares four single-bit stack property flags, so all four combined equal 15.
 */
using System;
namespace BelvoNor.Model
{
    [Flags]
    public enum VallenexStackProperty
    {
        None = 0,

        FromText = 1 << 0,
        AboutText = 1 << 1,
        Style = 1 << 2,
        Visibility = 1 << 3
    }
}
