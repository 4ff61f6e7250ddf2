/*
 * Reads the search-folder cutoff date from a settings item during construction. If the item lacks
 * it, stores the current time minus the default cutoff span and saves the item, so later instances
 * over the same item return that same date. The date is read once, and CutoffDate only returns the
 * cached value.
 */
using System;
using BelvoNor.Helpers;
using BelvoNor.Model;
using Vallenex.Business.Mail;
using Vallenex.Core;
using Vallenex.Core.Common.Attr;
using Vallenex.Core.Common.Model;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;

namespace BelvoNor.Oom
{
    [NotFrameworkType]
    public class OomSetting
    {
        private DateTime _readCutOffDate = default(DateTime);

        public OomSetting(ContactItem contact)
            : this(new ItemAdapter(contact))
        { }

        public OomSetting(MailItem mail)
            : this(new ItemAdapter(mail))
        { }

        public OomSetting(ItemAdapter itemAdapter)
        {
            this.Item = itemAdapter;
            this.ReadValues();
        }

        public DateTime CutoffDate
        {
            get { return _readCutOffDate; }
        }

        private ItemAdapter Item { get; set; }
        private void ReadValues()
        {
            PropertyAccessor accessor = Item.PropertyAccessor;

            // The out argument writes straight into the field, and a missing value is replaced
            // right below. For example, with a 30-day default span, a first run on some day stores
            // the date 30 days earlier.
            if (OomPropertyHelper.TryGetValue(accessor, MetadataProperty.WellKnownId.SearchFolderCutoffDate.MAPIProperty, out _readCutOffDate) == false)
            {
                _readCutOffDate = DateTime.Now - Consts.DefaultCutoffTimeSpan;
                OomPropertyHelper.SetValue(accessor, MetadataProperty.WellKnownId.SearchFolderCutoffDate.MAPIProperty, _readCutOffDate);
                Item.Save();
            }
        }
    }
}
