/*
 * Event that carries a single Outlook mail wrapper, set after construction through Mail.
 */
using BelvoNor.Model;
using NetOffice.OutlookApi;

namespace BelvoNor.Oom
{
    #region Types

    public class OomSearchEvent : OomEvent
    {
        #region Properties

        public OomMailItem Mail { get; set; }

        #endregion

        #region Constructors
        public OomSearchEvent(OomObject source) : base(source)
        { }
        #endregion
    }

    #endregion
}
