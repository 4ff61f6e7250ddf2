/*
 * Ribbon command that opens its Url through Process.Start and takes its label, icon and category
 * from BasicRibbonCommand.
 */
using BelvoNor.Oom;
using System.Diagnostics;

namespace BelvoNor.Controls.Ribbon
{
    public class OpenUrlLinkCommand : BasicRibbonCommand
    {
        public OpenUrlLinkCommand(string url)
        {
            Url = url;
        }

        public string Url { get; set; }

        public override bool ExecuteCmd(OomExplorerSelections selection, OutlookCommandCntx cntx)
        {
            // Url is read at click time, so changing the property later changes the target.
            Process.Start(Url);
            return true;
        }
    }
}
