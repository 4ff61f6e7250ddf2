/*
 * Handles application-level COM events through two sink classes. One implements the plain
 * interface, whose methods return nothing; the other implements the _10 interface, where the older
 * methods return Int32. Both hand the manager and host version to OlApplicationEvents_BaseLogic
 * and supply their interface id through GetGUID. Only Quit does work, by calling the base DoQuit.
 * Reminder and the _10 search events pass their COM argument to Globals.ReleaseComObject, and
 * every other handler ignores its arguments.
 */
using System;
using FenveRa.Extensions;

namespace FenveRa
{
    /// <summary>
    /// With ClassInterfaceType.None no class interface is generated, so COM callers reach this
    /// object only through the interfaces it implements.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class OlApplicationEvents_SinkHelper : OlApplicationEvents_BaseLogic, IOutlookApplicationEvents
    {
       
        public OlApplicationEvents_SinkHelper(FenveRaManager owner, string hostVersion)
            : base(owner, hostVersion)
        {
        }

        /// <summary>
        /// The finalizer calls Dispose on the finalizer thread when the collector finalizes the
        /// object.
        /// </summary>
        ~OlApplicationEvents_SinkHelper()
        {
            Dispose();
        }


        #region "IOutlookApplicationEvents_Event members"

        /// <summary>
        /// cancel is never written, so this sink never stops the send.
        /// </summary>
        void IOutlookApplicationEvents.ItemSend(object item, ref bool cancel)
        {
        }

        void IOutlookApplicationEvents.NewMail()
        {
        }

        void IOutlookApplicationEvents.Reminder(object item)
        {
            Globals.ReleaseComObject(item);
        }

        void IOutlookApplicationEvents.OptionsPagesAdd(object pages)
        {
        }

        void IOutlookApplicationEvents.Startup()
        {
        }

        void IOutlookApplicationEvents.Quit()
        {
            DoQuit();
        }

        #endregion

        #region "IHelper"
        /// <summary>
        /// Supplies the id of the plain interface; the _10 sink returns
        /// OutlookApplicationEventsID_10 instead.
        /// </summary>
        protected override System.String GetGUID()
        {
            return GuidConsts.OutlookApplicationEventsID;
        }
        #endregion

    }


    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class OlApplicationEvents_10_SinkHelper : OlApplicationEvents_BaseLogic, IOutlookApplicationEvents_10
    {
        public OlApplicationEvents_10_SinkHelper(FenveRaManager owner, string hostVersion)
            : base(owner, hostVersion)
        {
        }

        ~OlApplicationEvents_10_SinkHelper()
        {
            Dispose();
        }


        #region "IOutlookApplicationEvents_10_Event Members"

        /// <summary>
        /// Every Int32 method in this sink returns 0, whether or not it did any work.
        /// </summary>
        Int32 IOutlookApplicationEvents_10.ItemSend(object item, ref bool cancel)
        {
            return 0;
        }

        Int32 IOutlookApplicationEvents_10.NewMail()
        {
            return 0;
        }

        Int32 IOutlookApplicationEvents_10.Reminder(object item)
        {
            Globals.ReleaseComObject(item);
            
            return 0;
        }

        Int32 IOutlookApplicationEvents_10.OptionsPagesAdd(object pages)
        {
            return 0;
        }

        Int32 IOutlookApplicationEvents_10.Startup()
        {
            return 0;
        }

        Int32 IOutlookApplicationEvents_10.Quit()
        {
            DoQuit();
            return 0;
        }

        /// <summary>
        /// The search object goes to ReleaseComObject as soon as the event arrives and is not used
        /// otherwise.
        /// </summary>
        void IOutlookApplicationEvents_10.AdvancedSearchComplete(object searchObject)
        {
            Globals.ReleaseComObject(searchObject);
        }

        void IOutlookApplicationEvents_10.AdvancedSearchStopped(object searchObject)
        {
            Globals.ReleaseComObject(searchObject);
        }

        void IOutlookApplicationEvents_10.MAPILogonComplete()
        {
        }

        #endregion
        #region "IHelper"
        protected override System.String GetGUID()
        {
            return GuidConsts.OutlookApplicationEventsID_10;
        }
        #endregion

    }
}
