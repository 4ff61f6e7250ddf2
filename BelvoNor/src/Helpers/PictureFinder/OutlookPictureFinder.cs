/*
 * Finds a contact photo by scanning an Outlook contacts folder tree once and caching the entry ID,
 * names and address of each contact item that has a picture, in a static list shared by all
 * instances. SetContactsFolder supplies the root and starts the load. GetPictureInfo loads lazily
 * if needed and walks the list for the first matching contact. It then reopens that item by entry
 * ID, saves its picture attachment to a temp file and turns the file into a PictureInfo.
 */
using NetOffice;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using System;
using System.Collections.Generic;
using Bratatra.Framework.Core.Log.Interface;
using System.IO;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;
using Vallenex.Business.Contact.Social;
using Vallenex.Business.Mail;
using Vallenex.Business.Contact;
using BelvoNor.Oom;

namespace BelvoNor.Helpers.PictureFinder
{
    public class OutlookPictureFinder : IPictureFinder
    {
        /// <summary>
        /// Keeps only what is needed to match requests, plus the Outlook entry ID used later to
        /// reopen the item when its picture is wanted.
        /// </summary>
        private class ContactWithPicture
        {
            public Vallenex.Core.BasicContact contact;
            public string EntryId;

            public bool Matches(Vallenex.Core.BasicContact otherContact)
            {
                if (contact != null && otherContact != null)
                {
                    if (otherContact.IsCompany) return false;

                    if (!string.IsNullOrWhiteSpace(contact.Address.Address) &&
                        contact.Address.Address.Equals(otherContact.Address.Address, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }

                    // string.Compare treats two nulls as equal, so names missing on both sides
                    // count as equal here.
                    if (string.Compare(contact.FirstName, otherContact.FirstName, StringComparison.InvariantCultureIgnoreCase) == 0
                        &&
                        string.Compare(contact.LastName, otherContact.LastName, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Load flag, root folder and cached list are static, shared by every instance; locker
        /// guards the load.
        /// </summary>
        private static bool _contactsLoaded = false;
        private static OomFolder _contactsFolder = null;
        private static List<ContactWithPicture> contacts;
        private static object locker = new object();

        public OutlookPictureFinder()
        {
        }

        /// <summary>
        /// Once _contactsLoaded is true, a later call here does not rebuild the list.
        /// </summary>
        public static void SetContactsFolder(OomFolder contactsFolder)
        {
            _contactsFolder = contactsFolder;
            LoadContacts();
        }

        /// <summary>
        /// Depth-first walk: reads items only from folders whose default message class starts with
        /// IPM.Contact, but descends into every subfolder regardless of class.
        /// </summary>
        private static void LoadContacts(MAPIFolder folder)
        {
            try
            {
                if (folder.DefaultMessageClass.StartsWith("IPM.Contact"))
                {
                    using (var items = folder.Items)
                    {
                        int icount = items.Count;
                        // Outlook collections are 1-based, so the index runs from 1 to Count
                        // inclusive.
                        for (int i = 1; i <= icount; i++)
                        {
                            ContactItem ci = null;
                            // Each item has its own try, so one unreadable item is skipped without
                            // stopping the folder scan.
                            try
                            {
                                using (var o = items[i] as IDisposable)
                                {
                                    ci = o as ContactItem;
                                    if (ci != null && ci.HasPicture)
                                    {
                                        ContactWithPicture cp = new ContactWithPicture();

                                        cp.EntryId = ci.EntryID;
                                        cp.contact = new Vallenex.Core.BasicContact();
                                        cp.contact.IsCompany = false;
                                        cp.contact.LastName = ci.LastName;
                                        cp.contact.FirstName = ci.FirstName;
                                        cp.contact.CompanyName = ci.CompanyName;
                                        cp.contact.Address = new Vallenex.Core.SmtpAddress(ci.GetSmtpAddress());

                                        contacts.Add(cp);
                                    }
                                }
                            }
                            catch(Exception exc)
                            {
                                exc.NOOP();
                            }
                        }
                    }
                }

                using (Folders subfolders = folder.Folders)
                {
                    for (int i = 1; i <= subfolders.Count; i++)
                    {
                        using (MAPIFolder subfolder = subfolders[i])
                        {
                            if (subfolder != null)
                            {
                                LoadContacts(subfolder);
                            }
                            else
                            {
                                LogManager.Log("Unable to load subfolders!");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure here abandons this folder and its remaining subfolders but keeps
                // contacts already added to the list.
                ex.NOOP();
            }
        }

        /// <summary>
        /// If no folder is set yet, it returns without setting the flag, so a later call can still
        /// load. The flag is set even when the walk threw, so a failed load is not retried.
        /// </summary>
        private static void LoadContacts()
        {
            lock(locker)
            {
                if(!_contactsLoaded)
                {
                    if(_contactsFolder == null)
                    {
                        return;
                    }

                    try
                    {
                        contacts = new List<ContactWithPicture>();

                        using (var leak = new NetOfficeLeakLogger("Outlook picture finder", 0))
                        {
                            LoadContacts(_contactsFolder.Folder);
                        }
                    }
                    catch (Exception exc)
                    {
                        exc.NOOP();
                    }

                    _contactsLoaded = true;
                }
            }
        }

        /// <summary>
        /// Matches are tried in folder-walk order. A match whose item can't be reopened, lacks the
        /// attachment or yields no PictureInfo is skipped and the scan goes on. Returns null if
        /// nothing is cached or no match gives a picture.
        /// </summary>
        public Vallenex.Business.Mail.PictureInfo GetPictureInfo(Vallenex.Core.BasicContact request)
        {
            if(!_contactsLoaded)
            {
                LoadContacts();
            }

            if (contacts == null)
            {
                return null;
            }

            foreach (ContactWithPicture contactWithPicture in contacts)
            {
                if (contactWithPicture.Matches(request))
                {
                    try
                    {
                        // Only metadata was cached, so the live item is reopened from its entry
                        // ID.
                        dynamic contactItem = Globals.GetItemFromId(contactWithPicture.EntryId);

                        using (IDisposable guard = contactItem)
                        {
                            if (contactItem != null && contactItem.HasPicture)
                            {
                                // The picture comes from the attachment with this fixed name, is
                                // saved to a new temp file, and is parsed by
                                // LocalCachePictureFinder with PstFile as its source type.
                                Attachment attachment = contactItem.Attachments["ContactPicture.jpg"];
                                if (attachment != null)
                                {
                                    string newFile = System.IO.Path.GetTempFileName();
                                    string oldFile = attachment.PathName;

                                    attachment.SaveAsFile(newFile);

                                    var pictureInfo = LocalCachePictureFinder.LoadPictureInfo(newFile, PictureFinderType.PstFile);

                                    if (pictureInfo != null)
                                    {
                                        return pictureInfo;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        exc.NOOP();
                    }
                }
            }

            return null;
        }
    }
}
