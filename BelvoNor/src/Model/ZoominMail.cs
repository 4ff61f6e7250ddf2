/*
 * Models one email: its identity and receive time, read state, box, and the stacks it belongs to
 * after evaluation. Property setters raise change notifications. The two UpdateProperties
 * overloads and UpdateStackProperties copy in new values and return flags naming only the
 * properties that actually changed, which the account then sends to its stacks.
 * NeedsEvaluationSaving compares the current membership with the persisted one and caches the
 * answer until either set is assigned again.
 */
using System;
using System.Collections.Generic;
using Bratatra.Core.Log;
using Bratatra.Framework.Core.Log.Interface;
using Vallenex.Core;
using Vallenex.Core.Common.Model;

namespace BelvoNor.Model
{
    public class ZoominMail : ZoominModelObject
    {
        public ZoominMail(String entryid, DateTime recvtime)
        {
            _entryid = entryid;
            _recvtime = recvtime;
        }


        #region Members

        private String _entryid;
        public String EntryID
        {
            get
            {
                return (_entryid);
            }
        }

        private String _folderentryid;
        public String FolderEntryID
        {
            get
            {
                return (_folderentryid);
            }
            set
            {
               _folderentryid = value;
            }
        }

        public String Subject { get; set; }


        private DateTime _recvtime;
        public DateTime ReceivedTime
        {
            get
            {
                return (_recvtime);
            }
        }
                

        private Boolean _isread;
        public Boolean IsRead
        {
            get
            {
                return (_isread);
            }
            set
            {
                // Setting the same value raises no notification; Box works the same way.
                if (_isread == value)
                {
                    return;
                }
                _isread = value;
                RaisePropertyChanged(() => IsRead);
            }
        }

        private ZoominBox _box;
        public ZoominBox Box
        {
            get
            {
                return (_box);
            }
            set
            {
                if (_box == value)
                {
                    return;
                }
                _box = value;
                RaisePropertyChanged(() => Box);
            }
        }

        private Int32 _stackEvalchecksum;
        public Int32 StackEvalChecksum
        {
            get
            {
                return (_stackEvalchecksum);
            }
            // Unlike IsRead and Box, this raises a notification even when the value is unchanged.
            // A value of 0 means the email has not been evaluated yet.
            set
            {
                _stackEvalchecksum = value;
                RaisePropertyChanged(() => StackEvalChecksum);
            }
        }

        private ZoominGuidSet _stackmembership;
        public ZoominGuidSet StackMembership
        {
            get
            {
                return (_stackmembership ?? (_stackmembership = new ZoominGuidSet()));
            }
            set
            {
                _stackmembership = value;
                // Clearing the cached comparison makes NeedsEvaluationSaving compare the sets
                // again on its next read.
                _needsEvaluationSaving = null;
                RaisePropertyChanged(() => StackMembership);
            }
        }

        private ZoominGuidSet _persistedStackMembership;
        public ZoominGuidSet PersistedStackMembership
        {
            get
            {
                return (_persistedStackMembership ?? (_persistedStackMembership = new ZoominGuidSet()));
            }
            set
            {
                _persistedStackMembership = value;
                _needsEvaluationSaving = null;
                RaisePropertyChanged(() => PersistedStackMembership);
            }
        }

        /// <summary>
        /// Null means not computed. Only assigning StackMembership or PersistedStackMembership
        /// resets it; changing the contents of either set in place does not.
        /// </summary>
        private Boolean? _needsEvaluationSaving = null;
        public Boolean NeedsEvaluationSaving
        {
            get
            {
                if (_needsEvaluationSaving.HasValue == false)
                {
                    _needsEvaluationSaving = !PersistedStackMembership.ContentEquals(StackMembership);
                }
                return (_needsEvaluationSaving.Value);
            }
        }


        /// <summary>
        /// Both this and Stems read through EvaluationParameters, so they need it to be set first.
        /// </summary>
        public IEnumerable<SmtpAddress> SenderAddresses
        {
            get
            {
                return(EvaluationParameters.SenderAddresses);
            }
        }

        public List<String> Stems
        {
            get
            {
                return (EvaluationParameters.Stems);
            }
        }


        #region EvaluationRequestParameters

        public EvaluationRequestParameters EvaluationParameters  { get; set; }

        #endregion

        #endregion Members


        /// <summary>
        /// Copies each property not masked by except where it differs. For example, with except =
        /// IsRead and a source whose IsRead and Box both differ, only Box is copied and the result
        /// is Box alone. A null source returns None.
        /// </summary>
        public ZoominMailProperty UpdateProperties(ZoominMail email, ZoominMailProperty except)
        {
            var result = ZoominMailProperty.None;

            if (email == null)
            {
                return (result);
            }

            if ((except.HasFlag(ZoominMailProperty.IsRead) == false) && (IsRead != email.IsRead))
            {
                IsRead = email.IsRead;
                result |= ZoominMailProperty.IsRead;
                LogManager.Log(LogSeverityType.Debug, "MailPropertyChanged (IsRead) : {0}", this);
            }
            if ((except.HasFlag(ZoominMailProperty.Box) == false) && (Box != email.Box))
            {
                Box = email.Box;
                result |= ZoominMailProperty.Box;
                LogManager.Log(LogSeverityType.Debug, "MailPropertyChanged (Box) : {0}", this);
            }
            if ((except.HasFlag(ZoominMailProperty.StackEvalChecksum) == false) && (StackEvalChecksum != email.StackEvalChecksum))
            {
                StackEvalChecksum = email.StackEvalChecksum;
                result |= ZoominMailProperty.StackEvalChecksum;
            }
            // Membership is compared by content, so an equal set in a new object is not reported
            // as a change.
            if ((except.HasFlag(ZoominMailProperty.StackMembership) == false) && (StackMembership.ContentEquals(email.StackMembership) == false))
            {
                StackMembership = email.StackMembership;
                result |= ZoominMailProperty.StackMembership;
            }
            return (result);
        }


        /// <summary>
        /// Sets box and read state directly and returns the flags of those that changed, or None.
        /// </summary>
        public ZoominMailProperty UpdateProperties(ZoominBox box, Boolean isread)
        {
            var result = ZoominMailProperty.None;

            if (Box != box)
            {
                Box = box;
                result |= ZoominMailProperty.Box;
                LogManager.Log(LogSeverityType.Debug, "MailPropertyChanged (Box) : {0}", this);
            }
            if (IsRead != isread)
            {
                IsRead = isread;
                result |= ZoominMailProperty.IsRead;
                LogManager.Log(LogSeverityType.Debug, "MailPropertyChanged (IsRead) : {0}", this);
            }
            return (result);
        }


        /// <summary>
        /// Assigning a new membership also clears the NeedsEvaluationSaving cache through the
        /// setter.
        /// </summary>
        public ZoominMailProperty UpdateStackProperties(ZoominGuidSet stackMembership, Int32 checksum)
        {
            var result = ZoominMailProperty.None;

            if (StackMembership.ContentEquals(stackMembership) == false)
            {
                StackMembership = stackMembership;
                result |= ZoominMailProperty.StackMembership;
            }

            if (StackEvalChecksum != checksum)
            {
                StackEvalChecksum = checksum;
                result |= ZoominMailProperty.StackEvalChecksum;
            }

            return (result);
        }
        

        public override string ToString()
        {
            return (String.Format("Subject: {0} EntryID: {1}", Subject, EntryID));
        }
    }
}
