/*
 * Wraps Outlook contact items and converts between a contact's stored MAPI properties and a
 * ZoominStack. LoadStackFromContact uses the stored contact type to choose how the stack filter is
 * built: from the SMTP address and names, from the address and company, or from serialized filter
 * text. It then fills the remaining stack texts and flags from properties or defaults, and assigns
 * and saves a new GUID when the contact has none. SaveStackToContact goes the other way: it marks
 * the contact as user-created, stores the filters as text, saves the contact and copies its
 * EntryID back to the stack.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using BelvoNor.Model;
using Vallenex.Business.Mail;
using Vallenex.Core;
using Vallenex.Core.Common.Attr;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;
using Vallenex.Core.Common.Model;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;

namespace BelvoNor.Oom
{
    [NotFrameworkType]
    public class OomContactItem : OomItemWrapper<ContactItem>
    {
        public OomContactItem(OomObject parent, ContactItem contact)
            : base(parent, contact, OlItemType.olContactItem)
        {
        }

        /// <summary>
        /// Gives typed access to the wrapped contact held by the base wrapper.
        /// </summary>
        public ContactItem Contact
        {
            get { return WrappedObject; }
        }
    }

    public class OomLegacyStackItem : OomContactItem
    {
        public OomLegacyStackItem(OomObject parent, ContactItem contact)
            : base(parent, contact)
        {
        }

        /// <summary>
        /// Returns null when the contact type is missing, when a well-known type has no SMTP
        /// address, when no filter text is stored, when no filter results, or when a new GUID
        /// cannot be written.
        /// </summary>
        public static ZoominStack LoadStackFromContact(ContactItem contact)
        {
            StackType type;
            // A contact without the ContactType property is not treated as a stack at all.
            if(!OomPropertyHelper.TryGetValue(contact.PropertyAccessor, MetadataProperty.WellKnownId.ContactType.MAPIProperty, out type))
                return null;

            StackFilterBase stackFilter = null;
            if(type == StackType.WellKnownByEmail)
            {
                string emailaddr;
                if(String.IsNullOrEmpty(emailaddr = contact.GetSmtpAddress()))
                    return null;

                string contactFullName = contact.FullName;
                string contactFirstName = contact.FirstName;
                string contactLastName = contact.LastName;
                string companyName = contact.CompanyName;

                stackFilter = MessageFilterHelper.GenerateSenderFilter(new SmtpAddress(emailaddr, contactFullName),
                                                                       contactFirstName, contactLastName,
                                                                       companyName);
            }
            else if(type == StackType.WellKnownByCompanyName)
            {
                string emailaddr;
                if (String.IsNullOrEmpty(emailaddr = contact.GetSmtpAddress()))
                    return null;

                string companyName = contact.CompanyName;
                stackFilter = MessageFilterHelper.GenerateCompanyFilter(new SmtpAddress(emailaddr, companyName));
            }
            else
            {
                string filters;
                if(!OomPropertyHelper.TryGetValue(contact.PropertyAccessor, MetadataProperty.WellKnownId.StackInfo.MAPIProperty, out filters))
                    return null;

                stackFilter = MessageFilterHelper.FromXmlString(filters);
            }
            
            if (stackFilter == null)
                return null;

            string fromtext;
            // Missing texts fall back to defaults derived from the filter just built. These
            // defaults are not written back to the contact.
            if (!OomPropertyHelper.TryGetValue(contact.PropertyAccessor, MetadataProperty.WellKnownId.StackFromText.MAPIProperty, out fromtext))
                fromtext = MessageFilterHelper.GetDefaultFromText(stackFilter);

            string abouttext;
            if (!OomPropertyHelper.TryGetValue(contact.PropertyAccessor, MetadataProperty.WellKnownId.StackAboutText.MAPIProperty, out abouttext))
                abouttext = MessageFilterHelper.GetDefaultAboutText(stackFilter);

            StackVisibility visiblity;
            if(!OomPropertyHelper.TryGetValue(contact.PropertyAccessor, MetadataProperty.WellKnownId.StackVisibility.MAPIProperty, out visiblity))
                visiblity = StackVisibility.DefaultFlags;

            StackSource stacksource;
            if (!OomPropertyHelper.TryGetValue(contact.PropertyAccessor, MetadataProperty.WellKnownId.StackSource.MAPIProperty, out stacksource))
                stacksource = StackSource.None;

            // The GUID is assigned once and persisted, so later loads of the same contact yield
            // the same StackID.
            Guid stackguid;
            bool writeguid = false;
            if (!OomPropertyHelper.TryGetValue(contact.PropertyAccessor, MetadataProperty.WellKnownId.StackGuid.MAPIProperty, out stackguid))
            {
                stackguid = Guid.NewGuid();
                if(!OomPropertyHelper.SetValue(contact.PropertyAccessor, MetadataProperty.WellKnownId.StackGuid.MAPIProperty, stackguid))
                    return null;

                writeguid = true;
            }

            // Saved only when a GUID was just written, so loading a contact that already has one
            // leaves the store untouched.
            if (writeguid)
                contact.Save();

            // Style is not read from the contact and always starts at the default flags.
            ZoominStack result = new ZoominStack(stackguid, stackFilter)
                                    {
                                        EntryID = contact.EntryID,
                                        FromText = fromtext,
                                        AboutText = abouttext,
                                        Style = StackStyle.DefaultStyleFlags,
                                        Visibility = visiblity,
                                        Source = stacksource
                                    };

            return result;
        }

        /// <summary>
        /// Returns false for a null contact or stack, and false when any step throws.
        /// </summary>
        public static bool SaveStackToContact(ContactItem contact, ZoominStack stack)
        {
            if (contact == null || stack == null)
                return false;

            try
            {
                // Save settings to contact
                OomPropertyHelper.SetValue(contact.PropertyAccessor, MetadataProperty.WellKnownId.StackGuid.MAPIProperty, stack.StackID);
                // Writes UserCreated whatever type the contact had before, so the next load takes
                // the StackInfo branch rather than rebuilding from the address.
                OomPropertyHelper.SetValue(contact.PropertyAccessor, MetadataProperty.WellKnownId.ContactType.MAPIProperty, StackType.UserCreated, true);
                OomPropertyHelper.SetValue(contact.PropertyAccessor, MetadataProperty.WellKnownId.StackFromText.MAPIProperty, stack.FromText);
                OomPropertyHelper.SetValue(contact.PropertyAccessor, MetadataProperty.WellKnownId.StackAboutText.MAPIProperty, stack.AboutText);
                OomPropertyHelper.SetValue(contact.PropertyAccessor, MetadataProperty.WellKnownId.StackVisibility.MAPIProperty, stack.Visibility);
                OomPropertyHelper.SetValue(contact.PropertyAccessor, MetadataProperty.WellKnownId.StackSource.MAPIProperty, stack.Source);

                // Serialize stack into string
                string sfcs = MessageFilterHelper.AsXmlString(stack.Filters);

                // Save serialized stack
                OomPropertyHelper.SetValue(contact.PropertyAccessor, MetadataProperty.WellKnownId.StackInfo.MAPIProperty, sfcs);

                // Generate something
                SmtpAddress eml = MessageFilterHelper.GenerateDummyEmail(stack.Filters);
                // Primary email address and display name
                contact.Email1Address = eml.Address;
                // The primary address is generated from the filters, so it is a value derived from
                // the stack rather than a real correspondent.
                contact.Email1DisplayName = eml.DisplayName;

                // Save all changes to disk
                contact.Save();

                // By now using this sequence of steps it gives it fully backwards compatibility with old Vallenex
                stack.EntryID = contact.EntryID;
                // Copied only after Save, because Outlook assigns a new item's EntryID when the
                // item is first saved.
                return true;
            }
            catch (Exception ex)
            {
                // The exception is not rethrown; callers only see false.
                ObjectHelper.NOOP(ex);
                return false;
            }
        }
    }
}
