/*
 * ItemAdapter lets code treat an Outlook mail item or contact item alike for property access,
 * saving and deleting. It checks for a mail item first and does nothing for any other object.
 * OomSettingsFolder uses it to empty two folders and to find or create the item whose properties
 * back OomSetting. The settings item is looked up in the legacy folder only, and only on first
 * access to Setting.
 */
using System;
using Vallenex.Core.Common.Attr;
using OlItemType = NetOffice.OutlookApi.Enums.OlItemType;

namespace BelvoNor.Oom
{
    /// <summary>
    /// For a default or non-item instance IsValid is false, PropertyAccessor is null, and Save and
    /// Delete do nothing.
    /// </summary>
    [NotFrameworkType]
    public struct ItemAdapter
    {
        public ItemAdapter(object item)
        {
            this._item = item;
        }

        private readonly object _item;
        /// <summary>
        /// Null when the wrapped object is neither a mail item nor a contact item.
        /// </summary>
        public NetOffice.OutlookApi.PropertyAccessor PropertyAccessor
        {
            get
            {
                NetOffice.OutlookApi.PropertyAccessor accessor = null;
                if (MailItem != null)
                    accessor = MailItem.PropertyAccessor;
                else if (ContactItem != null)
                    accessor = ContactItem.PropertyAccessor;

                return accessor;
            }
        }
        
        public void Save()
        {
            if (MailItem != null)
                MailItem.Save();
            else if (ContactItem != null)
                ContactItem.Save();
        }

        public void Delete()
        {
            if (MailItem != null)
                MailItem.Delete();
            else if (ContactItem != null)
                ContactItem.Delete();
        }
        
        public bool IsValid
        {
            get { return MailItem != null || ContactItem != null; }
        }

        private NetOffice.OutlookApi.ContactItem ContactItem
        {
            get { return _item as NetOffice.OutlookApi.ContactItem; }
        }

        private NetOffice.OutlookApi.MailItem MailItem
        {
            get { return _item as NetOffice.OutlookApi.MailItem; }
        }
    }

    [NotFrameworkType]
    public class OomSettingsFolder
    {
        private OomSetting _setting;

        public OomSettingsFolder(
            OomObject parent,
            NetOffice.OutlookApi.Folder legacyFolder,
            NetOffice.OutlookApi.Folder folder)
        {
            LegacyFolder = legacyFolder;
            Folder = folder;
        }

        /// <summary>
        /// Built on first access and then reused, so the folder scan and any item creation happen
        /// at most once per instance.
        /// </summary>
        public OomSetting Setting
        {
            get
            {
                // Don't really have to cache this until we have a consumer for the setting data that OomSetting contains.
                return _setting ?? (_setting = GetSettingItem());
            }
        }

        private NetOffice.OutlookApi.Folder LegacyFolder { get; set; }
        private NetOffice.OutlookApi.Folder Folder { get; set; }

        public void Clear()
        {
            Clear(LegacyFolder);
            Clear(Folder);
        }

        /// <summary>
        /// A null folder is ignored.
        /// </summary>
        private void Clear(NetOffice.OutlookApi.Folder folder)
        {
            if (folder != null)
            {
                // Outlook Items collections are 1-based and deleting an item shifts the later
                // indices down, so the loop runs backwards. Going forwards over three items,
                // deleting item 1 would move the old item 2 into index 1, and the loop would skip
                // it.
                for (int i = folder.Items.Count; i >= 1; i--)
                {
                    object objitem = folder.Items[i];
                    // A using on null is allowed, so objects that are not IDisposable are simply
                    // not disposed.
                    using (objitem as IDisposable)
                    {
                        ItemAdapter adapter = new ItemAdapter(objitem);
                        adapter.Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first item in the legacy folder that is a mail or contact item. Other items
        /// are disposed as they are skipped, while the match is kept because OomSetting holds it.
        /// </summary>
        private OomSetting GetSettingItem()
        {
            for (int i = 1; i <= LegacyFolder.Items.Count; ++i)
            {
                object item = LegacyFolder.Items[i];
                ItemAdapter adapter = new ItemAdapter(item);
                if (adapter.IsValid)
                    return new OomSetting(adapter);
                IDisposable disposable = item as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }

            // no settings item in the user's drafts folder, let's create one
            // (this makes us compatible with old code which stores our settings object into an item in the drafts folder)
            ItemAdapter created = new ItemAdapter(LegacyFolder.Items.Add(OlItemType.olContactItem));
            // The new contact is saved before OomSetting reads it. OomSetting may then write a
            // cutoff date and save it again.
            created.Save();
            return new OomSetting(created);
        }
        
    }
}
