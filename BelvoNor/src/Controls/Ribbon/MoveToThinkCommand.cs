/*
 * Move To Think Box button, which sends the selection to the Think box through MoveToBoxCommand.
 * Unlike the Done and Undone buttons it is always visible, and only its enabled state depends on
 * the selection.
 */
using Bratatra.Core.Analytics;
using System.Linq;
using BelvoNor.Oom;
using Vallenex.Core.Common.Model;
using System.Drawing;
using Vallenex.Core.Analytics;

namespace BelvoNor.Controls.Ribbon
{
    public class MoveToThinkCommand : MoveToBoxCommand
    {
        public MoveToThinkCommand()
            : base()
        {
        }

        public override string GetCmdKey()
        {
            return "MoveToThinkRibbon";
        }

        public override string GetCmdLabel()
        {
            return "Move To Think Box";
        }

        public override string GetCmdTooltip()
        {
            return "Move the currently selected message(s) to the think box";
        }


        public override Image GetCmdSmallIcon()
        {
            return Properties.Resources.MoveToThinkBox_16;
        }

        public override Image GetCmdLargeIcon()
        {
            return Properties.Resources.MoveToThinkBox_32;
        }

        public override bool GetCmdVisible(OomExplorerSelections selection)
        {
            return true;
        }

        public override bool GetCmdEnabled(Oom.OomExplorerSelections selection)
        {
            // A blocked UI disables the button before the selection is inspected.
            if (IsUIBlocked)
                return false;
            ZoominBox commonBox;
            if (!selection.GetCommonBox(out commonBox))
                return false;
            // Enabled for Priority or Done selections. A selection already in Think, or one with
            // no common box, leaves it disabled.
            return commonBox == ZoominBox.Priority || commonBox == ZoominBox.Done;
        }

        public override bool ExecuteCmd(OomExplorerSelections selection, OutlookCommandCntx cntx)
        {
            // Count is read now for the notification, while the move itself runs later on the
            // add-in thread.
            return base.ExecuteCmd(selection, ZoominBox.Think, Model.ZoominNotification.MovedToThinkBox(selection.Count), cntx);
        }
    }
}
