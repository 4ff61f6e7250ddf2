/*
 * Declares an enumeration of command contexts and a combinable flags enumeration of audiences.
 */
using System;

namespace BelvoNor.Controls.Ribbon
{
    public enum OutlookCommandCntx
    {
        Unknown, ExplorerRibbon, InspectorRibbon, ContextMenu
    }

    [Flags]
    public enum SupportCommandAudience
    {
        None, Dev=1, QA=2, Marketing=4
    }
}
