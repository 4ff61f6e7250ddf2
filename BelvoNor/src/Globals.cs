/*
 * Routes add-in services through one static ThisAddIn instance, gated by the AddinEnabled switch.
 * Each forwarding method checks AddinEnabled first. When it is false, the method returns a
 * fallback instead of reaching the instance: -1 for the instance number, null for item,
 * address-entry and delayed-post lookups, and false for queued work, while posts and sends do
 * nothing. ThisAddIn must be assigned before AddinEnabled is set true, because the enabled paths
 * use the instance without a null check.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using Office = NetOffice.OfficeApi;
using Outlook = NetOffice.OutlookApi;
using BelvoNor.Oom;
using Vallenex;
using BelvoNor.Controls.Ribbon;
using BelvoNor.Controls;
using BelvoNor.VTask;
using BelvoNor.Decorators;
using BelvoNor.Model;




namespace BelvoNor
{
    sealed class Globals
    {
        private static ThisAddIn _ThisAddIn;
        internal static ThisAddIn ThisAddIn
        {
            get { return _ThisAddIn; }
            set { _ThisAddIn = value; }
        }

        internal static bool AddinEnabled { get; set; }


        internal static int AssignExplorerInstanceNumber()
        {
            if (AddinEnabled)
                return _ThisAddIn.AssignExplorerInstanceNumber();
            else
                return -1;
        }

        public static object GetItemFromId(string entryid)
        {
            if (AddinEnabled)
                return _ThisAddIn.GetItemFromId(entryid);
            else
                return null;
        }

        public static Outlook.AddressEntry GetAddressEntryFromID(string entryid)
        {
            if (AddinEnabled)
                return _ThisAddIn.GetAddressEntryFromID(entryid);
            else
                return null;
        }

        internal static void AddinThreadPost(SendOrPostCallback callback, object state)
        {
            if (AddinEnabled)
                _ThisAddIn.AddinThreadPost(callback, state);
        }

        internal static void AddinThreadPost(SendOrPostCallback callback)
        {
            // Posts with a null state object.
            AddinThreadPost(callback, null);
        }

        public static void AddinThreadSend(SendOrPostCallback callback, object state)
        {
            if (AddinEnabled)
                _ThisAddIn.AddinThreadSend(callback, state);
        }

        public static bool QueueWorkItem(string debugName, string JobCategory, Action work, object callbackObject)
        {
            // The && short-circuits, so _ThisAddIn is not touched while disabled; otherwise the
            // instance's own result is returned.
            return AddinEnabled && _ThisAddIn.QueueWorkItem(debugName, JobCategory, work, callbackObject);
        }

        public static bool QueueWorkItem(string debugName, Action work, object callbackObject)
        {
            return AddinEnabled && _ThisAddIn.QueueWorkItem(debugName, work, callbackObject);
        }

        public static bool QueueWorkItem(string debugName, Action work)
        {
            // Passes a null callback object to the three-argument overload.
            return QueueWorkItem(debugName, work, null);
        }

        public static ThisAddIn.DelayedPost DelayAddinThreadPost(Action work, int milliseconds)
        {
            // Converts milliseconds to a TimeSpan, so 250 becomes 0.25 seconds, then reuses the
            // TimeSpan overload and its enabled check.
            return DelayAddinThreadPost(work, TimeSpan.FromMilliseconds(milliseconds));
        }

        public static ThisAddIn.DelayedPost DelayAddinThreadPost(Action work, TimeSpan delay)
        {
            if (AddinEnabled)
                return _ThisAddIn.DelayAddinThreadPost(work, delay);
            else
                return null;
        }
    }
}
