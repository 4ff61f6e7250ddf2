using System.Collections.Generic;
using NetOffice.OutlookApi;
using Vallenex.Business.Mail;
using Vallenex.Core.Common.Model;
using BelvoNor.Helpers;

namespace BelvoNor.Oom
{
    public class OomExplorerCreateEvent : OomExplorerEvent
    {
        public OomExplorerCreateEvent(OomObject source) : base(source) { }
    }

    public class OomExplorerActivateEvent : OomExplorerEvent
    {
        public OomExplorerActivateEvent(OomObject source) : base(source) { }
    }

    public class OomExplorerSelectionEvent : OomExplorerEvent
    {
        public OomExplorerSelectionEvent(OomObject source) : base(source) { }
    }

    public class OomExplorerCloseEvent : OomExplorerEvent
    {
        public OomExplorerCloseEvent(OomObject source) : base(source) { }
    }

    public class OomExplorerFolderSwitchEvent : OomExplorerEvent
    {
        public OomExplorerFolderSwitchEvent(OomObject source) : base(source) { }
        public Folder OldFolder { get; set; }
        public Folder NewFolder { get; set; }
    }

    public class OomInspectorCreateEvent : OomEvent
    {
        public OomInspectorCreateEvent(OomObject source) : base(source) { }
    }

    public class OomInspectorCloseEvent : OomEvent
    {
        public OomInspectorCloseEvent(OomObject source) : base(source) { }
    }

    /// <summary>
    /// Box, flags and original id of changed mails; ExistingEntries holds every entry id seen in
    /// the folder.
    /// </summary>
    public class OomMailSyncEvent : OomMailEvent
    {
        public class SyncValue
        {
            public string EntryID { get; set; }
            public ZoominBox Box { get; set; }
            public PR_MESSAGE_FLAGS_VALUES Flags { get; set; }
            public string OriginalEntryId { get; set; }
        }

        public OomMailSyncEvent(OomObject source) : base(source) { }

        private ZoominStringSet _existing;
        public ZoominStringSet ExistingEntries
        {
            get { return _existing ?? (_existing = new ZoominStringSet()); }
        }

        private List<SyncValue> _values;
        public List<SyncValue> SyncValues
        {
            get { return _values ?? (_values = new List<SyncValue>()); }
        }
    }

    public class OomMailEvaluationRequestEvent : OomMailEvent
    {
        public OomMailEvaluationRequestEvent(OomObject source) : base(source) { }

        private List<SummarizationQueue.EvaluationRequest> _requests;
        public List<SummarizationQueue.EvaluationRequest> Requests
        {
            get { return _requests ?? (_requests = new List<SummarizationQueue.EvaluationRequest>()); }
        }
    }
}
