/*
 * Event classes for account loading and for mail summarize, delete, create and load notifications.
 * The summarize and loaded events carry lists that are created empty on first read. Their getters
 * never return null, even after null is assigned, because the getter then creates a fresh list.
 * The loaded event also records whether its mails came from the saving store or from Outlook,
 * defaulting to Outlook.
 */
using System.Collections.Generic;
using BelvoNor.Helpers;
using static BelvoNor.Helpers.SummarizationQueue;
using BelvoNor.Model;
using NetOffice.OutlookApi;

namespace BelvoNor.Oom
{
    #region Types

    public class OomAccountLoadedEvent : OomAccountEvent
    {
        #region Constructors

        public OomAccountLoadedEvent(OomObject source) : base(source)
        { }
        #endregion


    }

    public class OomMailSummarizeEvent : OomMailEvent
    {
        public OomMailSummarizeEvent(OomObject source) : base(source)
        { }

        /// <summary>
        /// Reading Count creates the list if none exists yet, so it returns 0 rather than throwing.
        /// </summary>
        public int Count {
            get { return RequestParameters.Count; }
        }

        #region Properties

        private List<SummarizationQueue.SummarizationParameters> _requestParameters;

        public List<SummarizationQueue.SummarizationParameters> RequestParameters {
            get { return _requestParameters ?? (_requestParameters = new List<SummarizationQueue.SummarizationParameters>()); }
            set { _requestParameters = value; }
        }

        
        #endregion
    }

    public class OomMailDeletedEvent : OomMailEvent
    {
        #region Constructors

        public OomMailDeletedEvent(OomObject source) : base(source)
        { }
        #endregion


    }

    public class OomMailCreatedEvent : OomMailEvent
    {
        #region Constructors

        public OomMailCreatedEvent(OomObject source) : base(source)
        { }
        #endregion
    }

    public class OomMailLoadedEvent : OomMailEvent
    {
        #region Types

        #region Enums

        public enum Origin
        {
            SavingStore,
            Outlook
        };

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Counts only LoadedMails, not EvaluationRequests.
        /// </summary>
        public int Count {
            get { return LoadedMails.Count; }
        }

        private List<ZoominMail> _loadedMails;

        public Origin LoadingSource { get; set; }

        public List<ZoominMail> LoadedMails {
            get { return _loadedMails ?? (_loadedMails = new List<ZoominMail>()); }
            set { _loadedMails = value; }
        }

        private List<EvaluationRequest> _evaluationRequests;

        public List<EvaluationRequest> EvaluationRequests {
            get {
                return _evaluationRequests ??
                       (_evaluationRequests = new List<EvaluationRequest>());
            }
            set { _evaluationRequests = value; }
        }

        #endregion

        #region Constructors

        public OomMailLoadedEvent(OomObject source) : base(source)
        {
            // Defaults to Outlook, so a load from the saving store must set LoadingSource
            // explicitly.
            LoadingSource = Origin.Outlook;
        }
        #endregion
    }

    #endregion
}
