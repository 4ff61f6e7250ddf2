/*
 * Abstract ribbon command whose label, icon and category are settable properties, so a button can
 * be built without writing a subclass for it. DelegatedCommand adds an Action to run on click. The
 * label also serves as the tooltip, and one image serves as both the small and the large icon.
 * Every instance is visible and enabled whatever the selection.
 */
using System;
using System.Drawing;
using BelvoNor.Oom;
using Vallenex.Core.Utilities;

namespace BelvoNor.Controls.Ribbon
{
    public abstract class BasicRibbonCommand : RibbonCommand
    {
        public string Label { get; set; }
        public Image Icon { get; set; }
        public Category CommandCategory { get; set; }

        public override string GetCmdKey()
        {
            // The key is the label after ToTitleCase with all spaces removed, so labels must still
            // differ after that step to give distinct keys.
            return Label.ToTitleCase().Replace(" ", "");
        }

        public override string GetCmdLabel()
        {
            return Label;
        }

        public override string GetCmdTooltip()
        {
            return Label;
        }

        public override System.Drawing.Image GetCmdSmallIcon()
        {
            return Icon;
        }

        public override System.Drawing.Image GetCmdLargeIcon()
        {
            return Icon;
        }

        public override Category GetCategory()
        {
            return CommandCategory;
        }

        public override bool GetCmdVisible(OomExplorerSelections selection)
        {
            return true;
        }

        public override bool GetCmdEnabled(OomExplorerSelections selection)
        {
            return true;
        }
    }

    class DelegatedCommand : BasicRibbonCommand
    {
        public Action Command { get; set; }
        public override bool ExecuteCmd(OomExplorerSelections selection, OutlookCommandCntx cntx)
        {
            // Selection and context are ignored, and Command must be set first, because invoking a
            // null Action throws.
            Command();
            return true;
        }
    }
}
