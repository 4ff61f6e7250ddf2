/*
 * Keeps one box's share of a stack's mails, where each subclass returns a per-mail filter mask
 * that says whether the mail goes into the inherited list and whether it counts toward StackCount.
 * AddEMail applies the mask once. UpdateEMail and DeleteEMail change the list and then recount
 * over every held mail. Every collection-change notification first re-evaluates dashboard
 * visibility. The four subclasses fix the box: Priority counts only unread mails, Think counts
 * every mail it holds, Done counts none, and Other admits no mail and is never shown on the
 * dashboard.
 */
using System;
using System.Collections.Specialized;
using Vallenex.Core.Common.Model;

namespace BelvoNor.Model
{
    #region Types

    public abstract class VallenexBoxedMailCollection : ZoominMailCollection
    {
        #region Fields

        private ZoominStack _stack = null;
        /// <summary>
        /// Number of held mails whose mask carries AddToStackCount. AddEMail raises it by one;
        /// UpdateEMail and DeleteEMail recompute it through CalcStackCount.
        /// </summary>
        private int _stackcnt = 0;
        private bool _showdash = false;

        #endregion

        #region Public Abstract Getters

        public abstract ZoominBox GetBoxType();
        /// <summary>
        /// Decides, from the mail's current state alone, whether it is listed and whether it is
        /// counted. CalcStackCount calls it for every held mail, so it should give the same answer
        /// for an unchanged mail.
        /// </summary>
        public abstract VallenexBoxFilterMask GetFilterMask(ZoominMail email);

        #endregion

        #region Public Abstract Methods

        public abstract bool EvaluateDashboardVisibility();

        #endregion

        #region Constructor

        public VallenexBoxedMailCollection(ZoominStack stack, string title)
            : base(title)
        {
            _stack = stack;
        }
        #endregion

        #region Public Properties

        public ZoominStack Stack
        {
            get { return _stack; }
        }

        public ZoominBox ZoominBox
        {
            get { return GetBoxType(); }
        }

        /// <summary>
        /// The private setter raises PropertyChanged only when the value actually changes, so a
        /// recount that gives the same number stays silent.
        /// </summary>
        public int StackCount
        {
            get
            {
                return _stackcnt;
            }
            private set
            {
                if (_stackcnt != value)
                {
                    _stackcnt = value;
                    RaisePropertyChanged(() => StackCount);
                }
            }
        }

        /// <summary>
        /// Set only from RaiseCollectionChanged, so it reflects the list as of the last collection
        /// change.
        /// </summary>
        public bool IsVisibleOnDashboard
        {
            get { return _showdash; }
            private set
            {
                if(_showdash != value)
                {
                    _showdash = value;
                    RaisePropertyChanged(()=>IsVisibleOnDashboard);
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Always returns true, even when the mask admits neither the list nor the count. The two
        /// flags act independently: a read Priority mail gets AddToEMailList without
        /// AddToStackCount, so Count grows by one while StackCount stays put.
        /// </summary>
        public bool AddEMail(ZoominMail email)
        {
            VallenexBoxFilterMask mask = GetFilterMask(email);

            if (mask.HasFlag(VallenexBoxFilterMask.AddToEMailList))
                Add(email);

            if (mask.HasFlag(VallenexBoxFilterMask.AddToStackCount))
                StackCount++;

            return true;
        }

        /// <summary>
        /// Looks up the held entry by EntryID before masking the new state. A mail that left this
        /// box is removed, a mail that entered it is added, and a mail already held keeps its
        /// existing entry. Always returns true.
        /// </summary>
        public bool UpdateEMail(ZoominMail email, ZoominMailProperty props)
        {
            ZoominMail origemail = TryGetValue(email.EntryID);
            VallenexBoxFilterMask mask = GetFilterMask(email);

            if (mask.HasFlag(VallenexBoxFilterMask.AddToEMailList))
            {
                if (origemail == null)
                    Add(email);
            }
            else
            {
                if(origemail != null)
                    Remove(email.EntryID);
            }

            // Recounted over all held mails instead of adjusted by one, so the count matches the
            // masks of whatever the list holds after the add or remove.
            StackCount = CalcStackCount();

            return true;
        }

        /// <summary>
        /// Returns false for a null or empty id or an id not held, and true only after a removal.
        /// </summary>
        public bool DeleteEMail(string entryid)
        {
            if (String.IsNullOrEmpty(entryid))
                return false;

            ZoominMail email = TryGetValue(entryid);
            if (email == null)
                return false;
            
            Remove(entryid);

            StackCount = CalcStackCount();

            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Walks every held mail and calls GetFilterMask on each, so the cost grows with the size
        /// of the list. An empty list gives 0.
        /// </summary>
        private int CalcStackCount()
        {
            int result = 0;

            foreach (ZoominMail email in this)
            {
                VallenexBoxFilterMask mask = GetFilterMask(email);
                if (mask.HasFlag(VallenexBoxFilterMask.AddToStackCount))
                    result++;
            }

            return result;
        }

        /// <summary>
        /// Visibility is refreshed before the base raises the event, so handlers of the collection
        /// change already see the new IsVisibleOnDashboard. Its own PropertyChanged fires first,
        /// and only if the value flipped.
        /// </summary>
        protected override void RaiseCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            IsVisibleOnDashboard = EvaluateDashboardVisibility();
            base.RaiseCollectionChanged(args);
        }

        #endregion
    }

    #region Known Box Implementations

    public class VallenexPriorityMailCollection : VallenexBoxedMailCollection
    {
        #region Constructor

        public VallenexPriorityMailCollection(ZoominStack stack)
            : base(stack, string.Format("Priority EMails of {0}", stack))
        { }

        #endregion

        #region VallenexBoxedMailCollection Members

        public override ZoominBox GetBoxType()
        {
            return ZoominBox.Priority;
        }

        /// <summary>
        /// For example, an unread mail in the Priority box gets AddToTotalCount, AddToEMailList and
        /// AddToStackCount. A read one gets only the first two, and a mail in any other box gets
        /// None.
        /// </summary>
        public override VallenexBoxFilterMask GetFilterMask(ZoominMail email)
        {
            VallenexBoxFilterMask mask = VallenexBoxFilterMask.None;

            ZoominBox box = email.Box;
            if (box == ZoominBox.Priority)
            {
                mask |= VallenexBoxFilterMask.AddToTotalCount;
                mask |= VallenexBoxFilterMask.AddToEMailList;

                if(!email.IsRead)
                    mask |= VallenexBoxFilterMask.AddToStackCount;
            }

            return mask;
        }

        /// <summary>
        /// Visible whenever at least one mail is held, whatever its read state.
        /// </summary>
        public override bool EvaluateDashboardVisibility()
        {
            if (this.Count != 0)
                return true;

            return false;
        }

        #endregion
    }

    public class VallenexThinkMailCollection : VallenexBoxedMailCollection
    {
        #region Constructor

        public VallenexThinkMailCollection(ZoominStack stack)
            : base(stack, string.Format("Think EMails of {0}", stack))
        { }

        #endregion

        #region VallenexBoxedMailCollection Members

        public override ZoominBox GetBoxType()
        {
            return ZoominBox.Think;
        }

        /// <summary>
        /// Every mail in the Think box is both listed and counted, regardless of read state.
        /// </summary>
        public override VallenexBoxFilterMask GetFilterMask(ZoominMail email)
        {
            VallenexBoxFilterMask mask = VallenexBoxFilterMask.None;

            ZoominBox box = email.Box;
            if (box == ZoominBox.Think)
            {
                mask |= VallenexBoxFilterMask.AddToTotalCount;
                mask |= VallenexBoxFilterMask.AddToEMailList;
                mask |= VallenexBoxFilterMask.AddToStackCount;
            }

            return mask;
        }

        public override bool EvaluateDashboardVisibility()
        {
            if (this.Count != 0)
                return true;

            return false;
        }

        #endregion
    }

    public class VallenexDoneMailCollection : VallenexBoxedMailCollection
    {
        #region Constructor

        public VallenexDoneMailCollection(ZoominStack stack)
            : base(stack, string.Format("Done EMails of {0}", stack))
        { }

        #endregion

        #region VallenexBoxedMailCollection Members

        public override ZoominBox GetBoxType()
        {
            return ZoominBox.Done;
        }

        /// <summary>
        /// Done mails are listed but never counted, so StackCount for this box stays 0.
        /// </summary>
        public override VallenexBoxFilterMask GetFilterMask(ZoominMail email)
        {
            VallenexBoxFilterMask mask = VallenexBoxFilterMask.None;

            ZoominBox box = email.Box;
            if (box == ZoominBox.Done)
            {
                mask |= VallenexBoxFilterMask.AddToTotalCount;
                mask |= VallenexBoxFilterMask.AddToEMailList;
            }

            return mask;
        }

        public override bool EvaluateDashboardVisibility()
        {
            if (this.Count != 0)
                return true;

            return false;
        }

        #endregion
    }

    public class VallenexOtherMailCollection : VallenexBoxedMailCollection
    {
        #region Constructor

        public VallenexOtherMailCollection(ZoominStack stack)
            : base(stack, string.Format("Other EMails of {0}", stack))
        { }

        #endregion

        #region VallenexBoxedMailCollection Members

        public override ZoominBox GetBoxType()
        {
            return ZoominBox.Other;
        }

        /// <summary>
        /// Returns None for every mail, so this collection never lists or counts anything.
        /// </summary>
        public override VallenexBoxFilterMask GetFilterMask(ZoominMail email)
        {
            VallenexBoxFilterMask mask = VallenexBoxFilterMask.None;

            int cntguids = email.StackMembership.Guids.Count;

            return mask;
        }

        /// <summary>
        /// Never shown on the dashboard, even when mails are held.
        /// </summary>
        public override bool EvaluateDashboardVisibility()
        {
            return false;
        }

        #endregion
    }

    #endregion

    #endregion
}
