/*
 * Sends a canned reply to the single selected mail item. ExecuteCmd logs analytics, resolves each
 * selected entry to a MailItem and calls SendQuickReply. SendQuickReply creates a reply, inserts
 * the stored text right after the HTML body tag through MergePrefixIntoHtmlBody, and sends it at
 * once. If the HTML merge throws, the reply falls back to a plain-text body. All instances share
 * one lazily built Quick Reply category.
 */
using Bratatra.Core.Analytics;
using System;
using Vallenex.Model;
using NetOffice.OutlookApi;
using BelvoNor.Oom;
using System.Drawing;
using Vallenex.Core.Analytics;
using Vallenex.Business.Mail;
using System.Text.RegularExpressions;

namespace BelvoNor.Controls.Ribbon
{
    public class QuickReplyCommand : RibbonCommand
    {
        private Vallenex.Model.QuickReply _qr;
        /// <summary>
        /// Returned as the ribbon command key, so each quick reply needs a distinct one.
        /// </summary>
        private string _key;
        /// <summary>
        /// Static, so it is shared by every QuickReplyCommand and built on the first GetCategory
        /// call.
        /// </summary>
        private static Category QuickReplyCategory;

        public QuickReplyCommand(string key, Vallenex.Model.QuickReply quickReply)
            : base()
        {
            _key = key;
            _qr = quickReply;
        }

        /// <summary>
        /// Captures the first opening body tag with its attributes. Without Singleline, .*? cannot
        /// cross a line break, so a tag split across lines does not match.
        /// </summary>
        private static readonly Regex RegexBodyReplyMerge = new Regex(@"(<body.*?>)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        public static string MergePrefixIntoHtmlBody(string pBodyPrefix, string pHtmlBody)
        {
            string newBody;
            // A null or empty prefix returns the HTML unchanged, even when it has no body tag.
            if (string.IsNullOrEmpty(pBodyPrefix))
                newBody = pHtmlBody;
            else
            {
                bool lIsReplaced = false;
                // The count of 1 limits insertion to the first match, and the prefix goes in
                // unescaped as HTML. For example, prefix "Thanks" with "<html><BODY dir=ltr>Hi"
                // gives "<html><BODY dir=ltr>ThanksHi".
                newBody = RegexBodyReplyMerge.Replace(
                        pHtmlBody,
                        pMatch =>
                        {
                            lIsReplaced = true;
                            return pMatch.Groups[1].Value + pBodyPrefix;
                        },
                        1);
                // The evaluator sets this flag only on a match. With no body tag the method throws
                // MailException rather than returning the text unchanged.
                if (!lIsReplaced)
                {
                    throw new MailException("Failed to match prefix insertion regex");
                }
            }
            return newBody;
        }

        public void SendQuickReply(MailItem EMail, Vallenex.Model.QuickReply reply)
        {

            MailItem emailResponse = EMail.Reply();

            try
            {
                emailResponse.HTMLBody = MergePrefixIntoHtmlBody(
                    reply.Body, emailResponse.HTMLBody);
            }
            catch (Exception)
            {
                // Any exception from reading, merging or assigning HTMLBody ends up here. The
                // reply body is then replaced by plain text: the quick reply text, a CRLF, then
                // the original message's Body.
                emailResponse.Body = reply.Body + "\r\n" + EMail.Body;
            }

            // The reply is sent straight away without being displayed, so the user cannot edit it
            // first.
            emailResponse.Send();

        }

        public override string GetCmdKey()
        {
            return _key;
        }

        public override string GetCmdLabel()
        {
            return _qr.Title;
        }

        public override string GetCmdTooltip()
        {
            return "Reply to this email instantly";
        }

        public override Image GetCmdSmallIcon()
        {
            return BelvoNor.Properties.Resources.QuickReply_16;
        }

        public override Image GetCmdLargeIcon()
        {
            return BelvoNor.Properties.Resources.QuickReply_32;
        }

        public override Category GetCategory()
        {
            if (QuickReplyCategory == null)
            {
                // Built once and cached, so the label and icons set here persist for all later
                // calls on any instance.
                QuickReplyCategory = new Category();
                QuickReplyCategory.Label = "Quick Reply";
                QuickReplyCategory.SmallIcon = new IconImage(GetCmdSmallIcon());
                QuickReplyCategory.LargeIcon = new IconImage(GetCmdLargeIcon());
            }
            return QuickReplyCategory;
        }

        public override bool GetCmdVisible(Oom.OomExplorerSelections selection)
        {
            // Visible and enabled only for exactly one selected item; zero or several items hide
            // the button.
            if (selection.Count != 1)
                return false;
            return true;
        }

        public override bool GetCmdEnabled(Oom.OomExplorerSelections selection)
        {
            if (IsUIBlocked)
                return false;
            return selection.Count == 1;
        }

        public override bool ExecuteCmd(OomExplorerSelections selection, OutlookCommandCntx cntx)
        {
            // One analytics event per click, tagged with the reply title and sent before any item
            // is looked up.
            Vallenex.Core.Analytics.GASettings.SendQuickReply(AnalyticsEngine.Current, ToAnalyticsCategory(cntx), _qr.Title);

            foreach (OomExplorerSelection item in selection)
            {

                // Items that are not MailItem become null through the as cast and are skipped.
                var mailItem = Globals.GetItemFromId(item.EntryID) as MailItem;

                if (mailItem != null)
                {
                    SendQuickReply(mailItem, _qr);
                    // The original item is released after its reply has been sent.
                    mailItem.Dispose();
                }



            }
            return true;
        }
    }
}
