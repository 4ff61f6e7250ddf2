/*
 * Holds one stack's identity, its filter, its display settings and the mails that belong to it.
 * Setting a display property raises a change notification. The EMails collection is the master
 * record of which mails the stack holds, keyed by entry id. The four box collections are created
 * on first use and kept in step with it through AddEMail, UpdateEMail and DeleteEMail. A mail
 * belongs to the stack only while its StackMembership lists this StackID.
 */
using System;
using Vallenex.Core.Common.Model;

namespace BelvoNor.Model
{
    /// <summary>
    /// A stack: a filter over the account's mail, the mails its evaluation put in it (by
    /// StackMembership) and their split into the Priority, Think, Done and Other boxes.
    /// </summary>
    public class ZoominStack : ZoominModelObject
    {
        /// <summary>
        /// Fixed at construction and never copied by UpdateProperties. IsMember compares each
        /// mail's membership against it.
        /// </summary>
        private readonly Guid _stackid;
        private StackFilterBase _filters;
        private string _fromtext;
        private string _abouttext;
        private StackStyle _style;
        private StackVisibility _visibility;
        private StackSource _source;
        private ZoominMailCollection _emails;
        private VallenexPriorityMailCollection _priority;
        private VallenexThinkMailCollection _think;
        private VallenexDoneMailCollection _done;
        private VallenexOtherMailCollection _other;

        /// <summary>
        /// Filters are stored as given. FilterKey and FilterCategories recompute from them on every
        /// read instead of caching a result.
        /// </summary>
        public ZoominStack(Guid stackid, StackFilterBase filters)
        {
            _stackid = stackid;
            _filters = filters;
        }

        public Guid StackID
        {
            get { return _stackid; }
        }

        /// <summary>
        /// Entry id of the Outlook item the stack is stored in.
        /// </summary>
        public string EntryID { get; set; }

        public string FromText
        {
            get { return _fromtext; }
            // The notification is raised on every set, even when the value is unchanged.
            set { _fromtext = value; RaisePropertyChanged(() => FromText); }
        }

        public string AboutText
        {
            get { return _abouttext; }
            set { _abouttext = value; RaisePropertyChanged(() => AboutText); }
        }

        public StackStyle Style
        {
            get { return _style; }
            set { _style = value; RaisePropertyChanged(() => Style); }
        }

        public StackVisibility Visibility
        {
            get { return _visibility; }
            set { _visibility = value; RaisePropertyChanged(() => Visibility); }
        }

        public StackSource Source
        {
            get { return _source; }
            set { _source = value; RaisePropertyChanged(() => Source); }
        }

        public StackFilterBase Filters
        {
            get { return _filters; }
        }

        public string FilterKey
        {
            get { return _filters.GetFilterKey(); }
        }

        public StackFilterCategory FilterCategories
        {
            get { return MessageFilterHelper.GetCombinedCategories(_filters); }
        }

        public ZoominMailCollection EMails
        {
            // The collection's name is taken from ToString at first access. For example, FromText
            // "a" and AboutText "b" give the name EMails of From: "a" About: "b", and later text
            // changes do not rename it.
            get { return _emails ?? (_emails = new ZoominMailCollection(string.Format("EMails of {0}", this))); }
        }

        public VallenexPriorityMailCollection PriorityEMails
        {
            // Each box collection is constructed with this stack.
            get { return _priority ?? (_priority = new VallenexPriorityMailCollection(this)); }
        }

        public VallenexThinkMailCollection ThinkEMails
        {
            get { return _think ?? (_think = new VallenexThinkMailCollection(this)); }
        }

        public VallenexDoneMailCollection DoneEMails
        {
            get { return _done ?? (_done = new VallenexDoneMailCollection(this)); }
        }

        public VallenexOtherMailCollection OtherEMails
        {
            get { return _other ?? (_other = new VallenexOtherMailCollection(this)); }
        }

        public VallenexBoxedMailCollection GetBoxedEMails(ZoominBox box)
        {
            switch (box)
            {
                case ZoominBox.Priority: return PriorityEMails;
                case ZoominBox.Think: return ThinkEMails;
                case ZoominBox.Done: return DoneEMails;
                // Every value other than Priority, Think and Done falls back to the Other
                // collection.
                default: return OtherEMails;
            }
        }

        /// <summary>
        /// Whether the stack's visibility flags include the box.
        /// </summary>
        public bool IsVisibilitySet(ZoominBox box)
        {
            switch (box)
            {
                case ZoominBox.Priority: return Visibility.HasFlag(StackVisibility.PriorityBox);
                case ZoominBox.Think: return Visibility.HasFlag(StackVisibility.ThinkBox);
                case ZoominBox.Done: return Visibility.HasFlag(StackVisibility.DoneBox);
                default: return Visibility.HasFlag(StackVisibility.OtherBox);
            }
        }

        /// <summary>
        /// Shown on the dashboard of a box when its flag is set and the box has mails to show.
        /// </summary>
        public bool IsVisibleOnDashboard(ZoominBox box)
        {
            // Both checks must pass. A box whose visibility flag is set but whose collection
            // reports nothing to show is hidden.
            return IsVisibilitySet(box) && GetBoxedEMails(box).IsVisibleOnDashboard;
        }

        private bool IsMember(ZoominMail email)
        {
            return email.StackMembership.Guids.Contains(StackID);
        }

        private void AddToBoxes(ZoominMail email)
        {
            // The mail is recorded in EMails first and then offered to all four boxes. DeleteEMail
            // relies on EMails to decide whether the boxes need clearing.
            EMails.Add(email);
            PriorityEMails.AddEMail(email);
            ThinkEMails.AddEMail(email);
            DoneEMails.AddEMail(email);
            OtherEMails.AddEMail(email);
        }

        /// <summary>
        /// Takes the mail when its membership names this stack; a mail already held is skipped.
        /// </summary>
        public bool AddEMail(ZoominMail email)
        {
            // Returns false, with nothing changed, for a non-member or for an entry id already in
            // EMails, so repeated calls do not duplicate a mail.
            if (!IsMember(email) || EMails.Contains(email.EntryID))
                return false;

            AddToBoxes(email);
            return true;
        }

        /// <summary>
        /// Follows a change of the mail: it joins, leaves, or moves between the boxes.
        /// </summary>
        public bool UpdateEMail(ZoominMail email, ZoominMailProperty props)
        {
            // Membership held before the change is read first, giving four cases. A held mail that
            // is no longer a member is deleted. A non-member that was never held returns false. A
            // new member is added to all boxes. A held member has each box update it with props.
            // The last two return true.
            bool held = EMails.Contains(email.EntryID);
            if (!IsMember(email))
                return held && DeleteEMail(email.EntryID);

            if (!held)
            {
                AddToBoxes(email);
                return true;
            }

            PriorityEMails.UpdateEMail(email, props);
            ThinkEMails.UpdateEMail(email, props);
            DoneEMails.UpdateEMail(email, props);
            OtherEMails.UpdateEMail(email, props);
            return true;
        }

        public bool DeleteEMail(string entryid)
        {
            // An unknown entry id returns false and leaves the boxes untouched.
            if (!EMails.Contains(entryid))
                return false;

            EMails.Remove(entryid);
            PriorityEMails.DeleteEMail(entryid);
            ThinkEMails.DeleteEMail(entryid);
            DoneEMails.DeleteEMail(entryid);
            OtherEMails.DeleteEMail(entryid);
            return true;
        }

        /// <summary>
        /// Copies the stored properties of another instance of the same stack.
        /// </summary>
        public void UpdateProperties(ZoominStack stack)
        {
            // EntryID is an auto-property, so copying it raises no notification. The id and the
            // held mails are not copied.
            EntryID = stack.EntryID;
            FromText = stack.FromText;
            AboutText = stack.AboutText;
            Style = stack.Style;
            Visibility = stack.Visibility;
            Source = stack.Source;
            // Filters has no setter, so the field is assigned directly and the notification is
            // raised by hand.
            _filters = stack.Filters;
            RaisePropertyChanged(() => Filters);
        }

        public override string ToString()
        {
            // This text also names the EMails collection when it is created.
            return string.Format("From: \"{0}\" About: \"{1}\"", FromText, AboutText);
        }
    }
}
