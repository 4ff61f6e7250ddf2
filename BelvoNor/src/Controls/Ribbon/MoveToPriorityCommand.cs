/*
 * Mark Undone button, which moves a selection from the Done box back to Priority. Its static
 * MoveToPriorityEnabled test is also what MoveToDoneCommand uses to hide itself, so the two
 * buttons swap depending on the selection's shared box.
 */
using Bratatra.Core.Analytics;
using System;
using System.Linq;
using Vallenex.Core.Common.Model;
using Vallenex.Core.Analytics;
using System.Drawing;
using BelvoNor.Oom;

namespace BelvoNor.Controls.Ribbon
{
    public class MoveToPriorityCommand : MoveToBoxCommand
    {
        public MoveToPriorityCommand() : base() { }

        public override string GetCmdKey()
        {
            return "MarkUndoneRibbon";
        }

        public override string GetCmdLabel()
        {
            return "Mark Undone";
        }

        public override string GetCmdTooltip()
        {
            return "Move the currently selected message(s) back to the priority box";
        }

        public override Image GetCmdSmallIcon()
        {
            return Properties.Resources.Undone;
        }

        public override Image GetCmdLargeIcon()
        {
            return Properties.Resources.Undone;
        }

        /// <summary>
        /// True only when GetCommonBox succeeds and reports Done. For example, a selection entirely
        /// in Think returns false, so Mark Undone hides and Mark As Done shows.
        /// </summary>
        public static bool MoveToPriorityEnabled(OomExplorerSelections selection)
        {
            ZoominBox commonBox;
            if (!selection.GetCommonBox(out commonBox))
                return false;
            return commonBox == ZoominBox.Done;
        }

        public override bool GetCmdVisible(OomExplorerSelections selection)
        {
            // Visibility follows the enabled state, so the button also hides while the UI is
            // blocked. In that state a Done selection shows neither this button nor Mark As Done.
            return GetCmdEnabled(selection);
        }

        public override bool GetCmdEnabled(Oom.OomExplorerSelections selection)
        {
            if (IsUIBlocked)
                return false;
            return MoveToPriorityEnabled(selection);
        }

        public override bool ExecuteCmd(OomExplorerSelections selection, OutlookCommandCntx cntx)
        {
            // The target is always Priority, whichever box the items came from.
            return base.ExecuteCmd(selection, ZoominBox.Priority, Model.ZoominNotification.MovedToPriorityBox(selection.Count), cntx);
        }
    }
}
