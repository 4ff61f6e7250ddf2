/*
 * Classifies NetOffice Outlook objects by item type and wraps them. TryFindItemType tests an
 * object against each supported item class in a fixed order and reports the matching OlItemType.
 * CreateItemWrapper uses that type to build an OomMailItem or OomContactItem under a parent and
 * returns null for every other type. AsMailItem converts an object to a MailItem, and it also
 * accepts the bare _MailItem interface by wrapping it.
 */
using BelvoNor.Helpers;
using NetOffice.OutlookApi;
namespace BelvoNor.Oom
{
    public static class OomItemHelper
    {
        public static bool TryFindItemType(object obj, out NetOffice.OutlookApi.Enums.OlItemType type)
        {
            // The out value defaults to olMailItem even when the method fails, so callers must
            // check the return value rather than the type.
            type = NetOffice.OutlookApi.Enums.OlItemType.olMailItem;
            if (obj == null)
            {
                return false;
            }

            // The first cast that succeeds decides the type. An object that matches none of the
            // nine classes returns false.
            if (obj as MailItem != null)
            {
                type = NetOffice.OutlookApi.Enums.OlItemType.olMailItem;
                return true;
            }
            else if (obj as ContactItem != null)
            {
                type = NetOffice.OutlookApi.Enums.OlItemType.olContactItem;
                return true;
            }
            else if (obj as AppointmentItem != null)
            {
                type = NetOffice.OutlookApi.Enums.OlItemType.olAppointmentItem;
                return true;
            }
            else if (obj as TaskItem != null)
            {
                type = NetOffice.OutlookApi.Enums.OlItemType.olTaskItem;
                return true;
            }
            else if (obj as JournalItem != null)
            {
                type = NetOffice.OutlookApi.Enums.OlItemType.olJournalItem;
                return true;
            }
            else if (obj as NoteItem != null)
            {
                type = NetOffice.OutlookApi.Enums.OlItemType.olNoteItem;
                return true;
            }
            else if (obj as PostItem != null)
            {
                type = NetOffice.OutlookApi.Enums.OlItemType.olPostItem;
                return true;
            }
            else if (obj as DistListItem != null)
            {
                type = NetOffice.OutlookApi.Enums.OlItemType.olDistributionListItem;
                return true;
            }
            else if (obj as MobileItem != null)
            {
                // Mobile items are always reported as the SMS variant.
                type = NetOffice.OutlookApi.Enums.OlItemType.olMobileItemSMS;
                return true;
            }

            return false;
        }

        public static OomObject CreateItemWrapper(NetOffice.OutlookApi.Enums.OlItemType type, OomObject parent, object obj)
        {
            // Only the mail and contact types get wrappers. The casts assume obj matches type; an
            // obj that does not match throws InvalidCastException. The overload below ensures a
            // match by deriving type from obj.
            switch (type)
            {
                case NetOffice.OutlookApi.Enums.OlItemType.olMailItem:
                    return new OomMailItem(parent, (MailItem)obj);
                case NetOffice.OutlookApi.Enums.OlItemType.olContactItem:
                    return new OomContactItem(parent, (ContactItem)obj);
                default:
                    return null;
            }
        }

        public static OomObject CreateItemWrapper(OomObject parent, object obj)
        {
            NetOffice.OutlookApi.Enums.OlItemType type;
            if (!TryFindItemType(obj, out type))
            {
                return null;
            }

            return CreateItemWrapper(type, parent, obj);
        }

        public static MailItem AsMailItem(object obj)
        {
            var item = obj as MailItem;
            if (item != null)
            {
                return item;
            }

            // An object that exposes only the _MailItem interface is wrapped in a new MailItem.
            // Anything else gives null.
            var item2 = obj as _MailItem;
            if (item2 != null)
            {
                return new MailItem(item2);
            }

            return null;
        }
    }
}
