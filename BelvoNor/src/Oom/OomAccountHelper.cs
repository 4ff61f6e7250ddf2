/*
 * Reports and looks up the Outlook accounts of the current session through NetOffice. One routine
 * builds a text block for each account and shows it in a message box. The other two search the
 * session's Accounts collection. One matches the delivery store of the folder the user has open,
 * and the other matches an SMTP address without regard to case. Both lookups return null when
 * nothing matches.
 */
using NetOffice.OutlookApi;
using System;
using System.Linq;
using System.Text;
using BelvoNor.Helpers;

namespace BelvoNor.Oom
{
    public class OomAccountHelper
    {
        public static void DisplayAccountInformation(NetOffice.OutlookApi.Application app)
        {
            Accounts accts = app.Session.Accounts;
            StringBuilder msg = new StringBuilder();
            // Each account adds up to four labelled lines and then a blank line, which separates
            // the accounts in the message box.
            foreach (Account acct in accts)
            {
                msg.AppendFormat("DisplayName: {0}\n", acct.DisplayName);
                msg.AppendFormat("UserName: {0}\n", acct.UserName);
                msg.AppendFormat("SmtpAddress: {0}\n", acct.SmtpAddress);
                msg.Append("AccountType: ");
                // An account type outside the five listed cases leaves "AccountType: " with no
                // value. The AppendLine after the switch then ends that line, so that account gets
                // no blank separator.
                switch (acct.AccountType)
                {
                    case NetOffice.OutlookApi.Enums.OlAccountType.olExchange:
                        msg.AppendLine("Exchange");
                        break;
                    case NetOffice.OutlookApi.Enums.OlAccountType.olHttp:
                        msg.AppendLine("Http");
                        break;
                    case NetOffice.OutlookApi.Enums.OlAccountType.olImap:
                        msg.AppendLine("Imap");
                        break;
                    case NetOffice.OutlookApi.Enums.OlAccountType.olOtherAccount:
                        msg.AppendLine("Other");
                        break;
                    case NetOffice.OutlookApi.Enums.OlAccountType.olPop3:
                        msg.AppendLine("Pop3");
                        break;
                }
                msg.AppendLine();
            }

            System.Windows.Forms.MessageBox.Show(msg.ToString());
        }

        public static Account GetActiveAccount(NetOffice.OutlookApi.Application app)
        {
            // The active folder comes from OomFolderHelper. With no folder, or a folder with no
            // store, there is nothing to match, so the method returns null.
            Folder activef = OomFolderHelper.GetActiveFolder(app);
            if (activef == null)
            {
                return null;
            }

            Store activefstore = activef.Store;
            if (activefstore == null)
            {
                return null;
            }

            foreach (Account acct in app.Session.Accounts)
            {
                // Accounts are compared by store ID. The first account whose delivery store is the
                // store holding the active folder is returned.
                if (acct.DeliveryStore.StoreID == activefstore.StoreID)
                {
                    return acct;
                }
            }
            return null;
        }

        public static Account GetAccountForEmailAddress(NetOffice.OutlookApi.Application application, string smtpAddress)
        {
            foreach (Account account in application.Session.Accounts)
            {
                if (String.Compare(account.SmtpAddress, smtpAddress, /*ignorecase*/ true) == 0)
                {
                    return account;
                }
            }
            return null;
        }
    }
}
