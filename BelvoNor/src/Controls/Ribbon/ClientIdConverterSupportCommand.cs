/*
 * Adds a support command that opens the client-ID converter window from the ribbon. It is offered
 * to the Dev, QA and Marketing audiences.
 */
using BelvoNor.Oom;

namespace BelvoNor.Controls.Ribbon
{
    public class ClientIdConverterSupportCommand : SupportCommand
    {
        #region RibbonCommand Members

        public override string GetCmdLabel()
        {
            return @"Analytics ClientID Converter";
        }

        public override bool ExecuteCmd(OomExplorerSelections selection, OutlookCommandCntx cntx)
        {
            var dialog = new ClientIdConverterWindow();
            // ShowDialog blocks until the window closes, and its result is ignored, so the command
            // always reports success.
            dialog.ShowDialog();
            return true;
        }

        #endregion

        #region SupportCommand

        public override SupportCommandAudience GetAudience()
        {
            // The flags are combined, so SupportCommand.GetCmdVisible shows this command to a user
            // who holds any one of the three.
            return SupportCommandAudience.Dev | SupportCommandAudience.QA | SupportCommandAudience.Marketing;
        }

        #endregion
    }
}
