/*
 * Support command labelled "QA Automated Tests" that opens AutomatedTestWindow modally and reports
 * Dev and QA combined as its audience flags.
 */
namespace BelvoNor.Controls.Ribbon
{
    public class AutomatedTestSupportCommand : SupportCommand
    {
        public override string GetCmdLabel()
        {
            return "QA Automated Tests";
        }

        public override bool ExecuteCmd(Oom.OomExplorerSelections selection, OutlookCommandCntx cntx)
        {
            AutomatedTestWindow atw = new AutomatedTestWindow();
            // ShowDialog blocks until the window closes, so true is returned only afterwards.
            atw.ShowDialog();

            return true;
        }

        public override SupportCommandAudience GetAudience()
        {
            return SupportCommandAudience.Dev | SupportCommandAudience.QA;
        }
    }
}
