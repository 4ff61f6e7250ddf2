/*
 * Mark As Done button, which moves the selection to the Done box through MoveToBoxCommand. It
 * trades places with MoveToPriorityCommand: it hides when the whole selection shares the Done box,
 * and Mark Undone appears there instead.
 */
using Bratatra.Core.Analytics;
using System;
using System.Linq;
using BelvoNor;
using System.Drawing;
using BelvoNor.Oom;
using Vallenex.Core.Common.Model;
using BelvoNor.Model;

namespace BelvoNor.Controls.Ribbon
{
    public class MoveToDoneCommand : MoveToBoxCommand
    {
        public MoveToDoneCommand() : base() { }

        public override string GetCmdKey()
        {
            return "MarkAsDoneRibbon";
        }

        public override string GetCmdLabel()
        {
            return "Mark As Done";
        }

        public override string GetCmdTooltip()
        {
            return "Move the currently selected message(s) to the done box";
        }


        public override Image GetCmdSmallIcon()
        {
            return Properties.Resources.MarkAsDone_16;
        }

        public override Image GetCmdLargeIcon()
        {
            return Properties.Resources.MarkAsDone_32;
        }

        public override bool GetCmdVisible(OomExplorerSelections selection)
        {
            // This uses the static Done test rather than Mark Undone's GetCmdVisible, so the
            // UI-blocked flag does not change this button's visibility.
            return !MoveToPriorityCommand.MoveToPriorityEnabled(selection);
        }

        public override bool GetCmdEnabled(Oom.OomExplorerSelections selection)
        {
            if (IsUIBlocked)
                return false;
            ZoominBox commonBox;
            // When GetCommonBox finds no shared box, the button stays visible, because the Done
            // test also fails, but it is disabled.
            if (!selection.GetCommonBox(out commonBox))
                return false;
            // Enabled only from Priority or Think; a selection already in Done never reaches here
            // enabled.
            return commonBox == ZoominBox.Priority || commonBox == ZoominBox.Think;
        }

        public override bool ExecuteCmd(Oom.OomExplorerSelections selection, OutlookCommandCntx cntx)
        {
            // The notification text uses selection.Count at click time, before the posted move
            // runs.
            return base.ExecuteCmd(selection, ZoominBox.Done, ZoominNotification.MovedToDoneBox(selection.Count), cntx);
        }
    }
}
