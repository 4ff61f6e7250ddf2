/*
 * Ranks the recipients of recently sent messages by how often they appear, then adds those counts
 * up by mail domain to rank companies. Bootstrap pulls up to 50 messages from the injected source.
 * BootStrapVips counts each recipient and passes the count table to BootStrapCompanies, so the VIP
 * pass must run first. Both passes mark the top entries visible, keep a few more as suggestions
 * and log every decision. The results are exposed through VIPs and Companies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bratatra.Framework.Core.Log.Interface;
using Vallenex.Business.Mail;
using Vallenex.Business.Mail.Contacts;
using Vallenex.Core;

namespace Vallenex.Business.Contact
{
    public class VIPAddressFinder
    {
        /// <summary>
        /// Number of entries kept as suggestions beyond the visible ones, for VIPs here and for
        /// companies on the next line.
        /// </summary>
        readonly int MAX_NUMBER_OF_INVISIBLE_VIPS = 4;
        readonly int MAX_NUMBER_OF_INVISIBLE_COMPANIES = 3;
        readonly int MAX_NUMBER_OF_SENT_ITEMS_LOADED = 50;

        public class MessageAnalysisItem
        {
            public List<SmtpAddress> ToRecipients { get; set; }
        }

        public interface IMessageAnalysisSource
        {
            List<MessageAnalysisItem> GetMessagesForAnalysis(int maxMessages);
        }

        IMessageAnalysisSource _messageSource;

        List<MessageAnalysisItem> _messages;
        int _maxNumberOfVips;
        int _maxNumberOfCompanies;

        public VIPAddressFinder(IMessageAnalysisSource source)
        {
            _messageSource = source;
        }

        public List<VipAddressScore> Companies { get; protected set; }
        public List<VipAddressScore> VIPs { get; protected set; }

        /// <summary>
        /// VIPs and Companies stay unset until this runs, and each call rebuilds them from a fresh
        /// load of messages.
        /// </summary>
        public void Bootstrap(int pMaxNumberOfVips, int pMaxNumberOfCompanies)
        {
            _maxNumberOfVips = pMaxNumberOfVips;
            _maxNumberOfCompanies = pMaxNumberOfCompanies;
            
            using (TimeLogger l = new TimeLogger("CountConversationsPerRecipient", LogMode.PerformanceMonitor))
            {
                // Loaded messages are kept in a field because BootStrapVips reads them from there
                // rather than taking a parameter.
                _messages = _messageSource.GetMessagesForAnalysis(MAX_NUMBER_OF_SENT_ITEMS_LOADED);

                Dictionary<SmtpAddress, int> lConversationsPerRecipient = null;

                using (new TimeLogger("Bootstrapping VIPS"))
                {
                    lConversationsPerRecipient = BootStrapVips();
                }

                using (new TimeLogger("Bootstrapping Companies"))
                {
                    BootStrapCompanies(lConversationsPerRecipient);
                }

                // The count reported here is the number of distinct recipient addresses, which is
                // the size of the table BootStrapVips returned.
                l.OperationName = String.Format("CountConversationsPerRecipient: processed {0} messages in {1} conversations",
                    _messages.Count, lConversationsPerRecipient.Count);
            }
        }

        private void BootStrapCompanies(Dictionary<SmtpAddress, int> lConversationsPerRecipient)
        {
            Dictionary<string, VipAddressScore> lDomains = new Dictionary<string, VipAddressScore>();

            foreach (KeyValuePair<SmtpAddress, int> pair in lConversationsPerRecipient)
            {
                // Domains are grouped case-insensitively and without surrounding spaces, so
                // "X.com" and "x.com " fall into the same company.
                string lDomain = pair.Key.Host.ToLowerInvariant().Trim();

                VipAddressScore lResult;

                if (!lDomains.TryGetValue(lDomain, out lResult))
                {
                    lResult = new VipAddressScore();
                    // A placeholder address is built only so the contact can carry the domain as a
                    // host and derive names from it; IsCompany comes after, since
                    // DeduceNamesFromAddress skips companies.
                    lResult.Contact.Address = new SmtpAddress("fake@" + lDomain, lDomain);
                    lResult.Contact.DeduceNamesFromAddress();
                    lResult.Contact.IsCompany = true;
                    lResult.VipScore = pair.Value;
                    lDomains.Add(lDomain, lResult);
                }
                else
                {
                    lResult.VipScore += pair.Value;
                }
            }

            Companies = lDomains.OrderByDescending(pPair => pPair.Value.VipScore).Select(pair => pair.Value).ToList();

            // Everything past the allowed number of companies is marked not visible. With
            // _maxNumberOfCompanies = 2, indices 0–1 stay visible, 2–4 are logged as suggested and
            // 5 onward as rejected.
            List<VipAddressScore> lInvisibleCompanies = Companies.Skip(_maxNumberOfCompanies).ToList();
            foreach (VipAddressScore pInvisible in lInvisibleCompanies)
            {
                pInvisible.Visible = false;
            }

            for (int i = 0; i < Companies.Count; i++)
            {
                VipAddressScore lCompany = Companies[i];
                string Result = "";
                if (lCompany.Visible)
                {
                    Result = "Visible";
                }
                else if (i < (_maxNumberOfCompanies + MAX_NUMBER_OF_INVISIBLE_COMPANIES))
                {
                    Result = "Suggested";
                }
                else
                {
                    Result = "Rejected";
                }

                LogManager.Log("Company: {0} Score: {1} Result: {2}", lCompany.Contact.Address.Host, lCompany.VipScore, Result);
            }

            // Rejected companies are dropped only after logging, so the log still covers every
            // domain.
            Companies = Companies.Take(_maxNumberOfCompanies + MAX_NUMBER_OF_INVISIBLE_COMPANIES).ToList();
        }

        private Dictionary<SmtpAddress, int> BootStrapVips()
        {
            // Gather addresses per e-mails
            Dictionary<SmtpAddress, int> lConversationsPerRecipient = new Dictionary<SmtpAddress, int>();

            //Clean up addresses that are part of To/Cc/Bcc that are the same email address with different spelling
            Dictionary<string, SmtpAddress> lRecipients = new Dictionary<string, SmtpAddress>();
            
            // A failure inside one message is logged, and the loop moves on to the next message.
            // Counts already added from that message's earlier recipients are kept.
            foreach (MessageAnalysisItem pMessage in _messages)
            {
                try
                {
                    if (pMessage == null)
                    {
                        continue;
                    }


                    //count number of messages per address
                    foreach (SmtpAddress pAddress in pMessage.ToRecipients)
                    {
                        string Key = pAddress.Address.ToLowerInvariant();
                        SmtpAddress realAddress;
                        if (!lRecipients.TryGetValue(Key, out realAddress))
                        {
                            lRecipients.Add(Key, pAddress);
                            realAddress = pAddress;
                        }

                        int count;
                        // Each appearance adds one, so an address listed twice in the same message
                        // counts twice.
                        if (!lConversationsPerRecipient.TryGetValue(realAddress, out count))
                        {
                            lConversationsPerRecipient.Add(realAddress, 1);
                        }
                        else
                        {
                            lConversationsPerRecipient[realAddress] = ++count;
                        }
                    }
                }
                catch (Exception pEx)
                {
                    LogManager.This.PostLog(this, null, LogSeverityType.Error, "Failed to process message to count conversations for VIP calculation", pEx);
                }
            }


            // Highest counts come first. Equal counts keep the dictionary's enumeration order,
            // because OrderByDescending is a stable sort.
            IEnumerable<KeyValuePair<SmtpAddress, int>> lSortedList = lConversationsPerRecipient.OrderByDescending(pPair => pPair.Value);
            VIPs = new List<VipAddressScore>();

            int n = 0;

            foreach (KeyValuePair<SmtpAddress, int> lKeyValuePair in lSortedList)
            {
                // Visibility depends only on rank. With _maxNumberOfVips = 5, ranks 0–4 are
                // visible, 5–8 are suggested, and 9 onward are rejected and never added to VIPs.
                VipAddressScore result = new VipAddressScore
                {
                    VipScore = lKeyValuePair.Value,
                    Visible = n < _maxNumberOfVips
                };
                result.Contact.Address = lKeyValuePair.Key;
                result.Contact.DeduceNamesFromAddress();

                string Status = "";
                if (result.Visible)
                {
                    Status = "Visible";
                    VIPs.Add(result);
                }
                else if (n < (MAX_NUMBER_OF_INVISIBLE_VIPS + _maxNumberOfVips))
                {
                    Status = "Suggested";
                    VIPs.Add(result);
                }
                else
                {
                    Status = "Rejected";
                }

                LogManager.Log("VIP: {0} Score: {1} Result: {2}", result.Contact.Address.Address, result.VipScore, Status);

                n++;
            }

            // The unfiltered counts are returned, so the company totals include rejected addresses
            // as well.
            return lConversationsPerRecipient;
        }

        class StackInfo
        {
            public IStack Stack { get; set; }
            public int Count { get; set; }
        }
    }

}
