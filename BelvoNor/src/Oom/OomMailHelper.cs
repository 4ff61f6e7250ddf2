/*
 * Extracts SMTP addresses from a mail item's recipients and sender fields. GetRecipientOfType
 * collects into a set the addresses of recipients of one type. It resolves simple entries directly
 * and expands lists only when asked. The sender and on-behalf lookups read an entry-ID property,
 * go through OomAddressHelper's entry-ID cache, and return the first cached address.
 */
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using Vallenex.Core;
using Vallenex.Core.Common.Helper;
namespace BelvoNor.Oom
{
    public class OomMailHelper
    {
        public static HashSet<string> GetRecipientOfType(MailItem email, OlMailRecipientType type, bool expand)
        {
            // A null mail item returns an empty set rather than null.
            var addresses = new HashSet<string>();
            if (email == null)
            {
                return addresses;
            }

            foreach (Recipient recipient in email.Recipients)
            {
                // Recipient.Type is an int, so the enum is cast to int for the comparison.
                if (recipient.Type != (int)type)
                {
                    continue;
                }

                var addressEntry = recipient.AddressEntry;
                if (addressEntry == null)
                {
                    continue;
                }

                if (OomAddressHelper.IsSimpleAddressEntry(addressEntry))
                {
                    List<string> emails;
                    if (OomAddressHelper.ResolveSmtpAddress(addressEntry, out emails))
                    {
                        foreach (var address in emails)
                        {
                            addresses.Add(address);
                        }
                    }
                    continue;
                }

                // Non-simple entries such as distribution lists are skipped unless expand is true.
                // When it is, ExpandAddressEntry adds the list's own addresses and those of every
                // nested member.
                if (!expand)
                {
                    continue;
                }

                OomAddressHelper.ExpandAddressEntry(addressEntry, addresses);
            }

            return addresses;
        }
        public static SmtpAddress GetSenderSmtpAddress(MailItem email)
        {
            if (email == null)
            {
                return null;
            }

            string entryid;
            using (var accessor = email.PropertyAccessor)
            {
                // A missing sender entry-ID property yields null. Otherwise the cached list for
                // that ID is used, and a null or empty list also gives null.
                if (!OomPropertyHelper.TryGetValue(accessor, Vallenex.Business.Mail.MAPIProperties.PR_SENDER_ENTRYID, out entryid))
                {
                    return null;
                }
            }

            var addresses = OomAddressHelper.GetSmtpAddress(entryid);
            return addresses?.FirstOrDefault();
        }
        public static SmtpAddress GetOnBehalfSmtpAddress(MailItem email)
        {
            if (email == null)
            {
                return null;
            }

            string entryid;
            using (var accessor = email.PropertyAccessor)
            {
                // Same lookup as the sender, but on the sent-representing entry ID.
                if (!OomPropertyHelper.TryGetValue(accessor, Vallenex.Business.Mail.MAPIProperties.PR_SENT_REPRESENTING_ENTRYID, out entryid))
                {
                    return null;
                }
            }

            var addresses = OomAddressHelper.GetSmtpAddress(entryid);
            return addresses?.FirstOrDefault();
        }
    }
}
