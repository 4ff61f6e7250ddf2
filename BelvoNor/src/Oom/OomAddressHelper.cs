/*
 * Turns Outlook address entries, entry IDs and free-text addresses into normalized SMTP addresses.
 * ResolveSmtpAddress does the core work. It gathers addresses from the entry's MAPI proxy-address
 * property and, for Exchange users, from the Exchange user, with the primary address placed first.
 * The string overload resolves a name through the add-in's recipient and then delegates, and
 * LoadSmtpAddress wraps the strings as SmtpAddress objects named after the entry. Two static
 * dictionaries keyed by entry ID cache the loaded lists, each guarded by a lock on the dictionary
 * itself, and ExpandAddressEntry walks list members recursively into a set.
 */
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using Vallenex.Core;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;
using BelvoNor.Helpers;
namespace BelvoNor.Oom
{
    public class OomAddressHelper
    {
        /// <summary>
        /// Written only by GetSmtpAddress(AddressEntry). Once an ID is stored here, that overload
        /// returns the stored list without going back to Outlook.
        /// </summary>
        private static Dictionary<string, List<SmtpAddress>>
            FullyLoadedEntryIDToAddressCache = new Dictionary<string, List<SmtpAddress>>();
        /// <summary>
        /// Shared by both GetSmtpAddress overloads. The entry overload replaces any existing value
        /// with its fresh result, while the entry-ID overload only adds keys that are missing.
        /// </summary>
        private static Dictionary<string, List<SmtpAddress>>
            EntryIDToAddressCache = new Dictionary<string, List<SmtpAddress>>();

        /// <summary>
        /// An entry with a non-null Members collection is treated as a list rather than a single
        /// address. A null entry also counts as not simple.
        /// </summary>
        public static bool IsSimpleAddressEntry(AddressEntry entry)
        {
            if (entry == null)
            {
                return false;
            }

            if (entry.Members != null)
            {
                return false;
            }

            return true;
        }

        /// <returns>True if we managed to resolve the proxy addresses.</returns>
        public static bool ResolveSmtpAddress(
            AddressEntry address, out List<string> smtp)
        {
            using (var logger = new NetOfficeLeakLogger("ResolveSmtpAddress", 0))
            {
                // smtp is assigned before any return, so every false path of this overload leaves
                // callers an empty list, never null.
                smtp = new List<string>();
                if (address == null)
                {
                    return false;
                }

                using (var accessor = address.PropertyAccessor)
                {
                    //
                    // PR_EMS_AB_PROXY_ADDRESSES is a multi-value property
                    //
                    string[] proxyaddresses;
                    // Proxy values that are not valid SMTP addresses are skipped. The rest are
                    // normalized with unwrapping and appended in the order the property holds
                    // them.
                    if (OomPropertyHelper.TryGetValue(accessor,
                        Vallenex.Business.Mail.MAPIProperties.PR_EMS_AB_PROXY_ADDRESSES, out proxyaddresses))
                    {
                        if (proxyaddresses != null)
                        {
                            foreach (var proxyaddress in proxyaddresses)
                            {
                                if (SmtpAddress.IsValidSmtpAddress(proxyaddress))
                                {
                                    smtp.Add(SmtpAddress.NormalizeAddress(proxyaddress, /*UnwrapSmtp*/ true));
                                }
                            }
                        }
                    }
                }

                // For SMTP entries the entry's own address is inserted at index 0, so callers that
                // take the first item get it ahead of any proxy.
                if (address.AddressEntryUserType == OlAddressEntryUserType.olSmtpAddressEntry)
                {
                    smtp.Insert(0, SmtpAddress.NormalizeAddress(address.Address, /*UnwrapSmtp*/ true));
                }
                else if (address.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry ||
                    address.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
                {
                    // For Exchange entries the proxies are read again from the Exchange user and
                    // its primary SMTP address goes to index 0. If no Exchange user comes back,
                    // the method returns false even when proxies were already collected from the
                    // entry.
                    using (var exchangeuser = address.GetExchangeUser())
                    {
                        if (exchangeuser == null)
                        {
                            return false;
                        }

                        using (var accessor = exchangeuser.PropertyAccessor)
                        {
                            string[] proxyaddresses;
                            if (OomPropertyHelper.TryGetValue(accessor,
                                Vallenex.Business.Mail.MAPIProperties.PR_EMS_AB_PROXY_ADDRESSES, out proxyaddresses))
                            {
                                if (proxyaddresses != null)
                                {
                                    foreach (var proxyaddress in proxyaddresses)
                                    {
                                        if (SmtpAddress.IsValidSmtpAddress(proxyaddress))
                                        {
                                            smtp.Add(SmtpAddress.NormalizeAddress(proxyaddress, /*UnwrapSmtp*/ true));
                                        }
                                    }
                                }
                            }
                        }

                        var email = exchangeuser.PrimarySmtpAddress;
                        if (!string.IsNullOrWhiteSpace(email))
                        {
                            smtp.Insert(0, SmtpAddress.NormalizeAddress(email, /*UnwrapSmtp*/ true));
                        }
                    }
                }

                // Distinct keeps the first occurrence and compares ordinally, so the address at
                // index 0 stays first. For example, [p, x, p] becomes [p, x].
                if (smtp.Count > 1)
                {
                    smtp = smtp.Distinct().ToList();
                }
                return smtp.Count > 0;
            }
        }

        public static bool ResolveSmtpAddress(
            string address, out List<string> smtp)
        {
            // Unlike the AddressEntry overload, this one leaves smtp null when the input is empty
            // or no recipient is created.
            smtp = null;
            if (string.IsNullOrEmpty(address))
            {
                return false;
            }

            // A string that is already a valid SMTP address is returned normalized, with no
            // Outlook lookup.
            if (SmtpAddress.IsValidSmtpAddress(address))
            {
                smtp = new List<string>();
                smtp.Add(SmtpAddress.NormalizeAddress(address, /*UnwrapSmtp*/ true));
                return true;
            }

            try
            {
                // Any other text is resolved as a recipient by the add-in, and its address entry
                // goes through the overload above. An exception is passed to NOOP and the method
                // reports false.
                using (var recipient = Globals.ThisAddIn.CreateRecipient(address))
                {
                    if (recipient == null)
                    {
                        return false;
                    }

                    return ResolveSmtpAddress(recipient.AddressEntry, out smtp);
                }
            }
            catch (Exception ex)
            {
                ex.NOOP();
            }

            return false;
        }

        public static List<SmtpAddress> LoadSmtpAddress(AddressEntry address)
        {
            List<string> smtp;
            // Returns null rather than an empty list when resolution fails. Each address gets the
            // entry's Name as its display name.
            if (!ResolveSmtpAddress(address, out smtp))
            {
                return null;
            }

            var addresses = new List<SmtpAddress>();
            foreach (var smtpString in smtp)
            {
                var smtpaddress = new SmtpAddress();
                smtpaddress.Address = smtpString;
                smtpaddress.DisplayName = address.Name;
                addresses.Add(smtpaddress);
            }
            return addresses;
        }

        public static List<SmtpAddress> GetSmtpAddress(AddressEntry address)
        {
            // The full cache is checked under its lock, the load runs outside the lock, and the
            // result is stored afterwards. Two threads can therefore load the same ID; the later
            // one leaves the full cache unchanged but returns its own list. A null load result is
            // cached like any other.
            var entryid = address.ID;
            List<SmtpAddress> addresses;
            lock (FullyLoadedEntryIDToAddressCache)
            {
                if (FullyLoadedEntryIDToAddressCache.TryGetValue(entryid, out addresses))
                {
                    return addresses;
                }
            }

            addresses = LoadSmtpAddress(address);

            try
            {
                lock (FullyLoadedEntryIDToAddressCache)
                {
                    List<SmtpAddress> existingaddresses;
                    if (!FullyLoadedEntryIDToAddressCache.TryGetValue(entryid, out existingaddresses))
                    {
                        FullyLoadedEntryIDToAddressCache.Add(entryid, addresses);
                    }
                }

                // Removing and then adding replaces any list the entry-ID overload stored for this
                // ID, so later entry-ID lookups see this fully loaded result.
                lock (EntryIDToAddressCache)
                {
                    List<SmtpAddress> cachedaddresses;
                    if (EntryIDToAddressCache.TryGetValue(entryid, out cachedaddresses))
                    {
                        EntryIDToAddressCache.Remove(entryid);
                    }
                    EntryIDToAddressCache.Add(entryid, addresses);
                }
            }
            catch (Exception ex)
            {
                ex.NOOP();
            }

            return addresses;
        }

        public static List<SmtpAddress> GetSmtpAddress(string entryid)
        {
            using (var logger = new NetOfficeLeakLogger("OomAddressHelper.GetSmtpAddress", 0))
            {
                // A null or empty ID returns null without touching the cache or Outlook.
                if (string.IsNullOrEmpty(entryid))
                {
                    return null;
                }

                List<SmtpAddress> addresses;
                lock (EntryIDToAddressCache)
                {
                    if (EntryIDToAddressCache.TryGetValue(entryid, out addresses))
                    {
                        return addresses;
                    }
                }

                // On a cache miss the entry is fetched by ID, loaded, and then disposed if it is
                // IDisposable. A missing entry yields null, and that null is cached too.
                var address = Globals.ThisAddIn.GetAddressEntryFromID(entryid);
                using (address as IDisposable)
                {
                    using (var logger1 = new NetOfficeLeakLogger("OomAddressHelper.InnerLoadSmtpAddress", 0))
                    {
                        addresses = address != null ? LoadSmtpAddress(address) : null;
                    }
                    try
                    {
                        lock (EntryIDToAddressCache)
                        {
                            List<SmtpAddress> addresses1;
                            // The list is added only when the key is absent. A list stored
                            // meanwhile by another thread or the other overload is kept, though
                            // this call still returns its own result.
                            if (!EntryIDToAddressCache.TryGetValue(entryid, out addresses1))
                            {
                                EntryIDToAddressCache.Add(entryid, addresses);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.NOOP();
                    }
                    return addresses;
                }
            }
        }

        public static void ExpandAddressEntry(AddressEntry entry, HashSet<string> addresses)
        {
            // Adds into the caller's set, so an address shared by several members appears once. A
            // null entry or null set does nothing.
            if (entry == null || addresses == null)
            {
                return;
            }

            List<string> smtp;
            if (ResolveSmtpAddress(entry, out smtp))
            {
                foreach (var address in smtp)
                {
                    addresses.Add(address);
                }
            }

            // Members are expanded recursively, so nested lists are walked to any depth. A list's
            // own resolved addresses are added before those of its members.
            if (entry.Members != null)
            {
                foreach (AddressEntry member in entry.Members)
                {
                    ExpandAddressEntry(member, addresses);
                }
            }
        }
    }
}
