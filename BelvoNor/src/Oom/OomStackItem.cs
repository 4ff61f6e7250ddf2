/*
 * Converts between ZoominStack objects and the MAPI properties stored on an Outlook mail item. A
 * stack is loaded from those properties with defaults for any optional ones. It can be written
 * back in full, or have only its visibility updated. EntryID links a saved stack to its mail:
 * SaveStackToMail sets it, and UpdateStackVisibility uses it to find the item again.
 */
using System;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using Vallenex.Business.Mail;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;
using Vallenex.Core.Common.Model;
using BelvoNor.Model;
using MDProperty = Vallenex.Business.Mail.MetadataProperty;

namespace BelvoNor.Oom
{
    public class OomStackItem : OomMailItem
    {
        public OomStackItem(OomObject parent, MailItem mail) : base(parent, mail) { }

        /// <summary>
        /// Returns null when the StackType property is absent, when no filter is obtained from
        /// StackInfo, or when a missing GUID cannot be written back.
        /// </summary>
        public static ZoominStack LoadStackFromMail(MailItem mail)
        {
            StackType stackType;
            if (!mail.PropertyAccessor.TryGetValue(MDProperty.WellKnownId.StackType.MAPIProperty, out stackType))
            {
                return null;
            }

            StackFilterBase stackFilter = null;
            string filterData;
            if (mail.PropertyAccessor.TryGetValue(MDProperty.WellKnownId.StackInfo.MAPIProperty, out filterData))
            {
                stackFilter = MessageFilterHelper.FromXmlString(filterData);
            }

            // This covers a missing StackInfo property as well as a null result from
            // FromXmlString.
            if (stackFilter == null)
            {
                return null;
            }

            string fromText;
            if (!mail.PropertyAccessor.TryGetValue(MDProperty.WellKnownId.StackFromText.MAPIProperty, out fromText))
            {
                // A missing display text is derived from the filter instead of failing the load.
                fromText = MessageFilterHelper.GetDefaultFromText(stackFilter);
            }

            string aboutText;
            if (!mail.PropertyAccessor.TryGetValue(MDProperty.WellKnownId.StackAboutText.MAPIProperty, out aboutText))
            {
                aboutText = MessageFilterHelper.GetDefaultAboutText(stackFilter);
            }

            StackVisibility visibility;
            if (!mail.PropertyAccessor.TryGetValue(MDProperty.WellKnownId.StackVisibility.MAPIProperty, out visibility))
            {
                visibility = StackVisibility.Classic;
            }

            bool saveMail = false;
            Guid guid;
            // A mail with no stored GUID gets a new one written back and saved, so later loads of
            // the same mail return the same StackID.
            if (!mail.PropertyAccessor.TryGetValue(MDProperty.WellKnownId.StackGuid.MAPIProperty, out guid))
            {
                guid = Guid.NewGuid();

                if (!mail.PropertyAccessor.SetValue(MDProperty.WellKnownId.StackGuid.MAPIProperty, guid))
                {
                    return null;
                }

                saveMail = true;
            }

            if (saveMail)
            {
                // Save only if its a new guid creation.
                mail.Save();
            }

            // Style is always Accordion here; it is not read from the mail.
            return new ZoominStack(guid, stackFilter) {
                EntryID = mail.EntryID,
                FromText = fromText,
                AboutText = aboutText,
                Style = StackStyle.Accordion,
                Visibility = visibility
            };
        }

        /// <summary>
        /// Writes every stack property and saves the mail. Any exception returns false, and the
        /// mail may then hold only some of the new values.
        /// </summary>
        public static bool SaveStackToMail(MailItem mail, ZoominStack stack)
        {
            if (mail == null || stack == null)
                return false;
            try
            {
                PropertyAccessor propertyAccessor = mail.PropertyAccessor;
                propertyAccessor.SetValue(MDProperty.WellKnownId.StackGuid.MAPIProperty, stack.StackID);
                // StackType is always written as Local, whatever type the mail held before.
                propertyAccessor.SetValue(MDProperty.WellKnownId.StackType.MAPIProperty, StackType.Local, true);
                propertyAccessor.SetValue(MDProperty.WellKnownId.StackFromText.MAPIProperty, stack.FromText);
                propertyAccessor.SetValue(MDProperty.WellKnownId.StackAboutText.MAPIProperty, stack.AboutText);
                propertyAccessor.SetValue(MDProperty.WellKnownId.StackVisibility.MAPIProperty, stack.Visibility);
                propertyAccessor.SetValue(MDProperty.WellKnownId.StackSource.MAPIProperty, stack.Source);
                var filter = MessageFilterHelper.AsXmlString(stack.Filters);
                propertyAccessor.SetValue(MDProperty.WellKnownId.StackInfo.MAPIProperty, filter);
                mail.Save();
                // EntryID is read after Save, so the stack refers to the saved item that
                // UpdateStackVisibility later looks up.
                stack.EntryID = mail.EntryID;
                propertyAccessor.Dispose();
            }
            catch (Exception ex)
            {
                ObjectHelper.NOOP(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false when the stack is null, when no item is found for its EntryID, or when any
        /// step throws.
        /// </summary>
        public static bool UpdateStackVisibility(ZoominStack stack, StackVisibility visibility)
        {
            if (stack == null)
                return false;
            try
            {
                var msg = Globals.GetItemFromId(stack.EntryID);
                if (msg == null)
                {
                    return false;
                }
                using (dynamic item = msg)
                {
                    OomPropertyHelper.SetValue(item.PropertyAccessor, MDProperty.WellKnownId.StackVisibility.MAPIProperty, visibility, false);
                    item.Save();
                }
            }
            catch (Exception ex)
            {
                ObjectHelper.NOOP(ex);
                return false;
            }
            return true;
        }
    }
}
