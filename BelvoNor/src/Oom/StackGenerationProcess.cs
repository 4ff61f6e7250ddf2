using System;
using System.Collections.Generic;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using Bratatra.Framework.Core.Log.Interface;
using Vallenex.Business.Contact;
using Vallenex.Business.Mail.Contacts;
using Vallenex.Core;
using Vallenex.Core.Common.Model;
using BelvoNor.Model;

namespace BelvoNor.Oom
{
    /// <summary>
    /// First run of an account without stacks: ranks the people and companies the account writes
    /// to in its sent mail, makes a stack of each, and saves them through the stacks folder, which
    /// raises the created event the mail loading waits for.
    /// </summary>
    public class StackGenerationProcess : VIPAddressFinder.IMessageAnalysisSource
    {
        const int MaxVisibleVips = 6;
        const int MaxVisibleCompanies = 3;

        private readonly OomAccount _account;
        private readonly OomStacksFolder _stacksFolder;
        private readonly OomLegacyStacksFolder _legacyStacksFolder;

        public StackGenerationProcess(OomAccount account, OomStacksFolder stacksFolder)
        {
            _account = account;
            _stacksFolder = stacksFolder;
        }

        public StackGenerationProcess(OomAccount account, OomLegacyStacksFolder stacksFolder)
        {
            _account = account;
            _legacyStacksFolder = stacksFolder;
        }

        public void Run()
        {
            var finder = new VIPAddressFinder(this);
            finder.Bootstrap(MaxVisibleVips, MaxVisibleCompanies);

            var stacks = new List<ZoominStack>();
            foreach (var vip in finder.VIPs)
            {
                var contact = vip.Contact;
                stacks.Add(CreateStack(MessageFilterHelper.GenerateSenderFilter(contact.Address, contact.FirstName, contact.LastName, contact.CompanyName), vip.Visible));
            }
            foreach (var company in finder.Companies)
                stacks.Add(CreateStack(MessageFilterHelper.GenerateCompanyFilter(company.Contact.Address), company.Visible));

            LogManager.Log("Generated {0} stacks from sent mail", stacks.Count);

            // The created event is raised even for an empty list, so the mail loading starts.
            if (_stacksFolder != null)
                _stacksFolder.CreateStacks(stacks);
            else
                _legacyStacksFolder.CreateStacks(stacks);
            if (stacks.Count == 0)
                _account.RaiseOomEvent(new OomStackCreatedEvent(_account));
        }

        private static ZoominStack CreateStack(StackFilterBase filter, bool visible)
        {
            return new ZoominStack(Guid.NewGuid(), filter)
            {
                FromText = MessageFilterHelper.GetDefaultFromText(filter),
                AboutText = MessageFilterHelper.GetDefaultAboutText(filter),
                Style = StackStyle.Accordion,
                Visibility = visible ? StackVisibility.DefaultFlags : StackVisibility.Invisible,
                Source = StackSource.BootStrap
            };
        }

        /// <summary>
        /// The To recipients of the latest sent mails, newest first.
        /// </summary>
        public List<VIPAddressFinder.MessageAnalysisItem> GetMessagesForAnalysis(int maxMessages)
        {
            var result = new List<VIPAddressFinder.MessageAnalysisItem>();
            var sent = _account.Store.SentItems;
            if (sent == null)
                return result;

            var items = sent.Items;
            for (int i = items.Count; i >= 1 && result.Count < maxMessages; i--)
            {
                using (var mail = items[i] as MailItem)
                {
                    if (mail == null)
                        continue;

                    var to = new List<SmtpAddress>();
                    foreach (var address in OomMailHelper.GetRecipientOfType(mail, OlMailRecipientType.olTo, false))
                        to.Add(new SmtpAddress(address));
                    result.Add(new VIPAddressFinder.MessageAnalysisItem { ToRecipients = to });
                }
            }
            return result;
        }
    }
}
