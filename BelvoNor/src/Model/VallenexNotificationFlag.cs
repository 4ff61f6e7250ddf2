/*
 * Declares notification option flags: None is 0, and the rest are single bits from 1 to 16.
 */
using System;

namespace BelvoNor.Model
{
    [Flags]
    public enum ZoominNotificationFlag
    {
        None,

        CanClose = 1 << 0,
        AutoClose = 1 << 1,
        BlockUI = 1 << 2,

        CanDisable = 1 << 3,
        ActionAutoExecute = 1 << 4
    }
}
