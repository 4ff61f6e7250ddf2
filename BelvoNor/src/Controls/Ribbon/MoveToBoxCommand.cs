/*
 * Shared base for the box-move buttons. Subclasses pass a target box and a notification to the
 * protected ExecuteCmd, which sends analytics and then posts the move to the add-in thread.
 */
using Bratatra.Core.Analytics;
using System;
using Vallenex.Core.Analytics;
using Vallenex.Core.Common;
using Vallenex.Core.Common.Model;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;

namespace BelvoNor.Controls.Ribbon
{
    public abstract class MoveToBoxCommand : RibbonCommand
    {
        public MoveToBoxCommand() : base() { }

        protected bool ExecuteCmd(Oom.OomExplorerSelections selection, ZoominBox box, Model.ZoominNotification notify, OutlookCommandCntx cntx)
        {
            // Analytics go out before the move is posted, so the event is logged even if the move
            // later fails.
            GASettings.SendBoxMove(AnalyticsEngine.Current, ToAnalyticsCategory(cntx), box);

            Globals.AddinThreadPost(delegate
            {
                try
                {
                    Oom.OomMailItem.ChangeMessageBox(selection, box);
                    // The notification is pushed only when ChangeMessageBox returns without
                    // throwing. Inspector ribbons are also refreshed so that their buttons match
                    // the new box.
                    notify.Push(Model.ZoominNotificationType.Standard);
                    if (cntx == OutlookCommandCntx.InspectorRibbon)
                        Globals.ThisAddIn.Ribbon.InvalidateAllControls();
                }
                catch (Exception e)
                {
                    ObjectHelper.NOOP(e);
                }
            }, null);
            return true;
        }
    }
}
