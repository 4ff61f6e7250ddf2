/*
 * Defines the events passed between the wrapper objects. Every event keeps the object that created
 * it, and Raise hands the event back to that source's RaiseOomEvent. Subclasses only add typed
 * payload such as a folder, an explorer context or a set of mail entry IDs.
 */
using Vallenex.Core.Common.Model;
using OlObjectClass = NetOffice.OutlookApi.Enums.OlObjectClass;

namespace BelvoNor.Oom
{
    public class OomEvent
    {
        OomObject _source;
        /// <summary>
        /// Raise dereferences the stored source, so an event built with a null source throws when
        /// raised.
        /// </summary>
        public OomEvent(OomObject source)
        {
            _source = source;
        }
        public OomObject Source { get { return _source; } }
        /// <summary>
        /// No constructor here sets it; it stays null unless a caller assigns it.
        /// </summary>
        public OomAccount Account { get; set;}

        public void Raise()
        {
            _source.RaiseOomEvent(this);
        }
    }

    public class OomAccountEvent : OomEvent
    {
        public OomAccountEvent(OomObject source) : base (source) { }
    }

    public class OomAccountSelectedEvent : OomAccountEvent
    {
        public OomAccountSelectedEvent(OomObject source) : base(source) { }
    }

    public class OomAccountCreatedEvent : OomAccountEvent
    {
        public OomAccountCreatedEvent(OomObject source) : base(source) { }
    }
    
    public class OomExplorerEvent : OomEvent
    {
        public OomExplorerEvent(OomObject source) : base(source) { }
        /// <summary>
        /// Casts Source directly, so reading it throws InvalidCastException when the source is not
        /// an OomExplorer.
        /// </summary>
        public OomExplorer Explorer { get { return (OomExplorer)Source; } }
    }

    public class OomExplorerStackSwitchEvent : OomExplorerEvent
    {
        public OomExplorerStackSwitchEvent(OomObject source) : base(source) { }
        public BelvoNor.Model.ZoominAccount ZoominAccount { get; set; }
        public ZoominBox ZoominBox { get; set; }
        public BelvoNor.Model.ZoominStack ZoominStack { get; set; }
    }


    public class OomFolderEvent : OomEvent
    {
        public OomFolderEvent(OomObject source) : base(source) { }
        /// <summary>
        /// Set separately from Source: for an added folder, Source is the parent and Folder is the
        /// new child; for a moved folder both are the folder itself.
        /// </summary>
        public OomFolder Folder { get; set; }
    }

    public class OomFolderAddedEvent : OomFolderEvent
    {
        public OomFolderAddedEvent(OomObject source) : base(source) { }
    }

    public class OomFolderRemovedEvent : OomFolderEvent
    {
        public OomFolderRemovedEvent(OomObject source) : base(source) { }
    }

    public class OomMailEvent : OomEvent
    {
        public OomMailEvent(OomObject source) : base(source) { }

        ZoominStringSet _entryids;
        /// <summary>
        /// Created on first read, so a reader gets null only if null was assigned through the
        /// setter.
        /// </summary>
        public ZoominStringSet EntryIDs { get { return _entryids ?? (_entryids = new ZoominStringSet()); } set { _entryids = value; } }

    }

    public class OomMailAllLoadedEvent : OomMailEvent
    {
        public OomMailAllLoadedEvent(OomObject source) : base(source) { }
    }

}
