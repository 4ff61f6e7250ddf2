/*
 * Holds the analytics event names, helpers that report events, and a reversible scramble for a
 * client's address. EncryptUserPropertyValue runs EncryptOrDecrypt in encrypt mode, which writes a
 * numeric prefix from HashCryptoKey and then the text XORed with the repeating key; it then
 * narrows the result to ASCII and Base64-encodes it. DecryptUserPropertyValue undoes those steps
 * in reverse order and checks the prefix. Each Send method builds AnalyticsEvent objects from the
 * constants and hands them to the given AnalyticsEngine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Bratatra.Core.Analytics;
using Bratatra.Core.Helper;

using Vallenex.Core.Common.Model;

namespace Vallenex.Core.Analytics
{
    public class GASettings
    {
        #region Private methods & fields

        //Clients property will be encrypted using this key
        private const string ClientIDCryptoPassword = "CLIENT-ID-CRYPTO-PASSWORD-PLACEHOLDER";

        /// <summary>
        /// XOR is its own inverse, so one loop serves both directions and only the prefix handling
        /// differs. Decrypting with a key whose hash differs from the encrypting key's hash fails
        /// the prefix check and throws.
        /// </summary>
        private static string EncryptOrDecrypt(string text, string key, bool encrypt)
        {
            StringBuilder sb = new StringBuilder();
            string prefix = HashCryptoKey(key).ToString();

            if (encrypt)
            {
                //add prefix
                sb.Append(prefix);
            }
            else if (!text.StartsWith(prefix))
            {
                //invalid prefix
                throw new Exception("Invalid encoded prefix");
            }
            else
            {
                //skip prefix
                text = text.Substring(prefix.Length);
            }

            //the core of the encryption algorithm
            for (int i = 0; i < text.Length; i++)
            {
                char x = text[i];
                uint c = (uint)x;
                int ci = i % key.Length;
                char ck = key[ci];
                uint k = ck;
                // Each character is XORed with key[i % key.Length], so the key repeats over long
                // text. For example, 'A' (65) with 'k' (107) gives 42 ('*'), and 42 XOR 107 gives
                // 65 back.
                uint cx = c ^ k;
                char r = (char)cx;
                sb.Append(r);
            }

            //done
            return sb.ToString();
        }

        /// <summary>
        /// Adds the key's character codes to its length, but subtracts every fourth one, starting
        /// at index 0. For "abcde" this is 5 - 97 + 98 + 99 + 100 - 101 = 104, so the prefix is
        /// "104". The sum can also be negative, which gives a leading '-'.
        /// </summary>
        private static int HashCryptoKey(string key)
        {
            int t = key.Length;
            for (int i = 0; i < key.Length; i++)
            {
                if (i % 4 == 0)
                    t -= key[i];
                else
                    t += key[i];
            }
            return t;
        }
        #endregion

        #region Constant

        public const string DashboarsEventCategory = "Dashboard";
        public const string EMailEventCategory = "EMail";
        public const string AccountEventCategory = "Account";

        public const string StatisticEventCategory = "Statistic";

        public const string UnsupportedEventAction = "Unsupported";
        public const string MovedToEventAction = "MovedTo";
        public const string QuickReplyEventAction = "QuickReply";
        public const string VisitedEventAction = "Visited";

        public const string AddCustomStackEventAction = "AddCustomStack";
        public const string AddSuggestedStackEventAction = "AddSuggestedStack";
        public const string RemoveStackEventAction = "RemoveStack";
        public const string ReceivedEventAction = "Received";

        public const string TotalStackStatGroup = "Total Stack"; //total number of stacks/filters
        public const string VisibleStackStatGroup = "Visible Stack"; //visible number of stacks/filters
        public const string FolderStatGroup = "Folder"; //number of folders
        public const string EMailStatGroup = "EMail"; //number of emails

        public const string OutlookFolderView = "OutlookFolder";

        public const string ExplorerEventCategory = "Explorer";
        public const string InspectorEventCategory = "Inspector";
        public const string ContextMenuEventCategory = "ContextMenu";

        public const string iPhoneTrackingID = "UA-00000000-2";

        #endregion

        #region Public methods

        /// <summary>
        /// Returns Base64 of the ASCII form of the encrypted text. Any exception, such as a null
        /// input reaching the XOR loop, makes it return the input unchanged.
        /// </summary>
        public static string EncryptUserPropertyValue(string smtp)
        {
            try
            {
                //
                //encrypt key and encode it to ensure it respects google property policy
                //
                string enc = EncryptOrDecrypt(smtp, ClientIDCryptoPassword, true);

                byte[] wideBytes = Encoding.Unicode.GetBytes(enc);
                // ASCII conversion replaces characters above 127 with '?'. The round trip
                // therefore holds only while the address and key are ASCII, because their XOR
                // stays below 128.
                byte[] byteBytes = Encoding.Convert(Encoding.Unicode, Encoding.ASCII, wideBytes);
                string res = Convert.ToBase64String(byteBytes);

                return res;
            }
            catch (Exception ex)
            {
                ObjectHelper.NOOP(ex);

                //failed...assume it was not encrypted in the first place
                return smtp;
            }
        }

        /// <summary>
        /// Returns true with the decoded address. It returns false, leaving smtp null, when the
        /// input is null, the Base64 is malformed or the prefix does not match.
        /// </summary>
        public static bool DecryptUserPropertyValue(string value, out string smtp)
        {
            smtp = null;

            try
            {
                //
                //decode and decrypt
                //
                byte[] rawbytes = Convert.FromBase64String(value);
                // Each byte becomes one char again, which restores the text that the XOR loop
                // works on.
                string raw = Encoding.ASCII.GetString(rawbytes);
                smtp = EncryptOrDecrypt(raw, ClientIDCryptoPassword, false);

                return true;
            }
            catch (Exception ex)
            {
                ObjectHelper.NOOP(ex);
                return false;
            }
        }


        public static void SendBoxVisit(AnalyticsEngine engine, string category, ZoominBox box)
        {
            engine.Send(new AnalyticsEvent(category, VisitedEventAction, box.ToString()));
        }

        /// <summary>
        /// Sends two events with the MovedTo action: one under the caller's category and a second
        /// always under the EMail category.
        /// </summary>
        public static void SendBoxMove(AnalyticsEngine engine, string category, ZoominBox box)
        {
            engine.Send(new AnalyticsEvent(category, MovedToEventAction, box.ToString()));
            engine.Send(new AnalyticsEvent(EMailEventCategory, MovedToEventAction, box.ToString()));
        }

        public static void SendQuickReply(AnalyticsEngine engine, string category, string title)
        {
            engine.Send(new AnalyticsEvent(category, QuickReplyEventAction, title));
        }

        public static void SendAddCustomStack(AnalyticsEngine engine, string category, StackFilterCategory categories)
        {
            engine.Send(new AnalyticsEvent(category, AddCustomStackEventAction, categories.ToString()));
        }

        public static void SendAddSuggestedStack(AnalyticsEngine engine, string category, StackFilterCategory categories)
        {
            engine.Send(new AnalyticsEvent(category, AddSuggestedStackEventAction, categories.ToString()));
        }

        public static void SendRemoveStack(AnalyticsEngine engine, string category, StackFilterCategory categories)
        {
            engine.Send(new AnalyticsEvent(category, RemoveStackEventAction, categories.ToString()));
        }

        public static void SendNewEmail(AnalyticsEngine engine, EmailReceivedIn recv)
        {
            engine.Send(new AnalyticsEvent(EMailEventCategory, ReceivedEventAction, recv.ToString()));
        }

        /// <summary>
        /// Here the group takes the argument position that the other helpers use for an action, and
        /// the integer rides along as a fourth argument.
        /// </summary>
        public static void SendStatistic(AnalyticsEngine engine, string group, string name, int value)
        {
            engine.Send(new AnalyticsEvent(StatisticEventCategory, group, name, value));
        }

        public static void SendUnsupportedAccount(AnalyticsEngine engine, string account)
        {
            engine.Send(new AnalyticsEvent(AccountEventCategory, UnsupportedEventAction, account));
        }

        #endregion
    }
}
