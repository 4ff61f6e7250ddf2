/*
 * Holds one mail account's stacks, folders and emails, and keeps each stack in step whenever an
 * email is added, changed or removed. Stack membership changes go through StackLock, and each add
 * or delete recomputes a checksum over the stack IDs; an email whose StackEvalChecksum differs
 * from it is reported by EnumNeedEvalEMails as needing evaluation. Email updates work in two
 * steps: first the mail's own properties change, giving a set of flags for what changed, and then
 * those flags go to every stack. GetStats reads the collections to count totals, filter categories
 * and dashboard visibility.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Media;
using Vallenex.Core.Common.Helper;
using ObjectHelper = Bratatra.Core.Helper.ObjectHelper;
using Bratatra.Core.Log;
using Vallenex.Core.Analytics;
using Bratatra.Core.Analytics;
using Vallenex.Core.Common.Model;
using Vallenex.Core.Utilities;
using Bratatra.Framework.Core.Log.Interface;
using Vallenex.Core;
using System.Linq;

namespace BelvoNor.Model
{
    public class ZoominAccount : ZoominModelObject
    {
        #region Fields

        /// <summary>
        /// Guards the Stacks collection and the stack checksum. It is also held across loops that
        /// send emails to stacks, and by EnumStacks for as long as a caller is enumerating.
        /// </summary>
        public Object StackLock = new Object();

        #endregion Fields

        #region Constructors

        public ZoominAccount()
        {
        }

        #endregion Constructors


        #region Members

        /// <summary>
        /// Lower-cased so that addresses differing only in case give the same key. Throws if
        /// SmtpAddress is null.
        /// </summary>
        public String AccountID
        {
            get
            {
                return (SmtpAddress.ToLowerInvariant());
            }
        }


        private DateTime _CutoffDate;
        public DateTime CutoffDate
        {
            get { return _CutoffDate; }
            set { _CutoffDate = value; }
        }
    

        public String SmtpAddress { get; set; }

        public String DisplayName { get; set; }

        public ZoominAccountType AccountType { get; set; }

        public String ExchangeServerName { get; set; }
        public MSExchangeVersion ExchangeServerVersion { get; set; }

        private ZoominStackCollection _stacks;
        public ZoominStackCollection Stacks
        {
            get
            {
                // Created on first read, so Stacks, EMails and Folders are never null to callers.
                return (_stacks ?? (_stacks = new ZoominStackCollection()));
            }
        }

        private int _stackContentsChecksum;
        /// <summary>
        /// Has no setter; only AddStack and DeleteStack change it, by hashing the current stack
        /// IDs.
        /// </summary>
        public Int32 StackContentsChecksum
        {
            get
            {
                return (_stackContentsChecksum);
            }
        }

        private ZoominMailCollection _emails;
        public ZoominMailCollection EMails
        {
            get
            {
                return (_emails ?? (_emails = new ZoominMailCollection("All account emails")));
            }
        }

        private ZoominFolderCollection _folders;
        public ZoominFolderCollection Folders
        {
            get
            {
                return (_folders ?? (_folders = new ZoominFolderCollection()));
            }
        }


        public Boolean IsZoominCompatible
        {
            get
            {
                // For example, an Exchange account whose version is still Unknown returns false,
                // and so does any non-Exchange account.
                if (AccountType != ZoominAccountType.Exchange)
                {
                    return (false);
                }

                if (ExchangeServerVersion == MSExchangeVersion.Unknown)
                {
                    return (false);
                }

                // Relies on the version enum being ordered: NotSupported and every value above it
                // count as too new.
                if (ExchangeServerVersion >= MSExchangeVersion.NotSupported)
                {
                    return (false);
                }

                return (true);
            }
        }

        public ImageSource Image
        {
            get
            {
                return (GetAccountTypeImage(AccountType));
            }
        }

        private bool _loaded;
        public bool IsLoaded
        {
            get{ return _loaded;}
            set{ _loaded = value;}
        }

        private bool _cachedmode;
        public bool IsCachedMode
        {
            get { return _cachedmode;}
            set{ _cachedmode = value;}
        }

        public String MailServerType
        {
            get
            {
                String name;
                if (AccountType == ZoominAccountType.Exchange)
                {
                    // Exchange accounts show their server version name; any other account shows
                    // its account type name.
                    name = string.Format("{0}", ExchangeServerVersion);
                }
                else
                {
                    name = string.Format("{0}", AccountType);
                }
                return (name);
            }
        }

        #endregion Members


        #region Helpers


        /// <summary>
        /// Only Exchange gets its own image; every other type falls through to the shared image.
        /// </summary>
        public ImageSource GetAccountTypeImage(ZoominAccountType type)
        {
            ImageSource result;

            switch (type)
            {
                case ZoominAccountType.Exchange:
                    result = Resources.Assets.AccountExchangeImg;
                    break;

                default:
                    result = Resources.Assets.AccountOtherImg;
                    break;
            }
            return (result);
        }


        public VallenexAccountStats GetStats()
        {
            var stats = new VallenexAccountStats();
            
            // Totals are read without taking StackLock; only the stack loop below locks, through
            // EnumStacks.
            stats.TotalStacks = Stacks.Count;
            stats.TotalFolders = Folders.Count;
            stats.TotalEMails = EMails.Count;

            // Compute the breakdown of the priority list into the various candidate categories
			foreach (var stack in EnumStacks())
			{
				// The categories are flags, so one stack can count in several buckets. For
				// example, a VIP|About stack with 3 priority emails adds 1 and 3 to the VIP
				// totals, to the About totals and to the FromAbout totals.
				var categories = stack.FilterCategories;
				if (categories.HasFlag(StackFilterCategory.VIP))
				{
					stats.TotalVIPStacks += 1;
					stats.TotalVIPPriorityEMails += stack.PriorityEMails.Count;
				}
				if (categories.HasFlag(StackFilterCategory.Company))
				{
					stats.TotalCompanyStacks += 1;
					stats.TotalCompanyPriorityEMails += stack.PriorityEMails.Count;
				}
				if (categories.HasFlag(StackFilterCategory.About))
				{
					stats.TotalAboutStacks += 1;
					stats.TotalAboutPriorityEMails += stack.PriorityEMails.Count;
				}
				// FromAbout counts only stacks that combine About with VIP or Company.
				if (categories.HasFlag(StackFilterCategory.VIP) || categories.HasFlag(StackFilterCategory.Company))
				{
					if (categories.HasFlag(StackFilterCategory.About))
					{
						stats.TotalFromAboutStacks += 1;
						stats.TotalFromAboutPriorityEMails += stack.PriorityEMails.Count;
					}
				}

				// Compute the breakdown of the final list
				if (stack.IsVisibleOnDashboard(ZoominBox.Priority))
				{
					stats.VisiblePriorityStacks += 1;
					switch (stack.Source)
					{
						case StackSource.BootStrap:
							stats.VisiblePriorityBootstrapStacks += 1;
							break;
						
						case StackSource.Suggest:
							stats.VisiblePrioritySuggestStacks += 1;
							break;

						case StackSource.Custom:
							stats.VisiblePriorityCustomStacks += 1;
							break;
					}
				}
				// The Priority, Think and Done checks are independent, so one stack can count in
				// more than one box.
				if (stack.IsVisibleOnDashboard(ZoominBox.Think))
				{
					stats.VisibleThinkStacks += 1;
				}
				if (stack.IsVisibleOnDashboard(ZoominBox.Done))
				{
					stats.VisibleDoneStacks += 1;
				}
			}
			return (stats);
        }

		#endregion Helpers

        #region Stack Operations

        /// <summary>
        /// Joins the stack IDs in enumeration order with a trailing comma each, such as "a,b,", and
        /// hashes the string. The same set in a different order gives a different checksum. Callers
        /// hold StackLock already; EnumStacks locks again on the same thread, which the lock
        /// allows.
        /// </summary>
        private Int32 ComputeEvaluationHashCode()
        {
            StringBuilder collector;

            collector = new StringBuilder();
            foreach (var stack in EnumStacks())
            {
                collector.Append(stack.StackID);
                collector.Append(",");
            }
            return (collector.ToString().FastHashCode());
        }


        /// <summary>
        /// Returns false only for null. A stack whose ID is already present is ignored and still
        /// returns true, and the checksum is left unchanged.
        /// </summary>
        public bool AddStack(ZoominStack stack)
        {
            if (stack == null)
            {
                return (false);
            }

            lock (StackLock)
            {
                if (Stacks.Contains(stack.StackID) == false)
                {
                    Stacks.Add(stack);
                    // A new stack changes the checksum, so every email evaluated against the old
                    // set shows up in EnumNeedEvalEMails again.
                    _stackContentsChecksum = ComputeEvaluationHashCode();
                }
            }
            return (true);
        }


        /// <summary>
        /// Copies properties onto the stored stack with the same ID. The set of IDs stays the same,
        /// so the checksum is not recomputed.
        /// </summary>
        public Boolean UpdateStack(ZoominStack stack)
        {
            ZoominStack target;

            if (stack == null)
            {
                return (false);
            }
            
            lock (StackLock)
            {
                // The stored instance is looked up by ID, so the argument need not be the same
                // object that is held in Stacks.
                if ((target = Stacks.TryGetValue(stack.StackID)) == null)
                {
                    return (false);
                }

                target.UpdateProperties(stack);
            }
            return (true);
        }


        public Boolean DeleteStack(ZoominStack stack)
        {
            ZoominStack target;

            if (stack == null)
            {
                return (false);
            }
            
            lock (StackLock)
            {
                if ((target = Stacks.TryGetValue(stack.StackID)) == null)
                {
                    return (false);
                }

                // Removes by ID, not by reference, and then refreshes the checksum as AddStack
                // does.
                Stacks.Remove(stack.StackID);
                _stackContentsChecksum = ComputeEvaluationHashCode();
            }
            return (true);
        }


        /// <summary>
        /// Because this is an iterator, StackLock is taken on the first MoveNext and held until
        /// enumeration finishes or the enumerator is disposed.
        /// </summary>
        public IEnumerable<ZoominStack> EnumStacks()
        {
            lock (StackLock)
            {
                foreach (var stack in Stacks)
                {
                    yield return (stack);
                }
            }
        }

        #endregion Stack Operations


        #region EMail Operations

		/// <summary>
		/// Adds the email, or, if its EntryID is known already, merges it into the stored copy. In
		/// both cases the email is then offered to every stack.
		/// </summary>
		internal Boolean InternalAddEMail(ZoominMail email)
        {
            if (EMails.Contains(email.EntryID) == false)
            {
                EMails.Add(email);
            }
            else
            {
                // None excludes nothing, so every tracked property of the stored mail is brought
                // up to date and the stacks are told.
                UpdateEMail(email, ZoominMailProperty.None); // We do make sure the email contents are current.
            }

            if (email.EvaluationParameters == null)
            {
                ObjectHelper.NOOP(email);
            }

            lock (StackLock)
            {
                foreach (var stack in Stacks)
                {
                    // The incoming instance is passed to the stacks even when the stored copy was
                    // kept and updated instead.
                    stack.AddEMail(email);
                }
            }

            return (true);
        }


        /// <summary>
        /// Applies a new evaluation result to a known email. It returns false only when the EntryID
        /// is unknown; the out value is then null.
        /// </summary>
        public Boolean UpdateEMailStackMembership(String entryid, ZoominGuidSet stackMembership, Int32 stackEvaluationChecksum, out ZoominMail email)
        {
            email = EMails.TryGetValue(entryid);
            if (email == null)
            {
                // This can happen if the Outlook classify's event arrives before a corresponding 'new mail'
                // MAPI event. We should schedule a reload here...
                LogManager.Log("Unknown email was updated. We should reload it.");
                return (false);
            }

			// A checksum of 0 marks an email that has never been evaluated. Analytics events are
			// sent only for these, and only after the account has loaded.
			var firstTimeEvaluation = (email.StackEvalChecksum == 0);
			if (firstTimeEvaluation && IsLoaded)
			{
				GASettings.SendNewEmail(AnalyticsEngine.Current, EmailReceivedIn.Dashboard);
				var folder = Folders.TryGetValue(email.FolderEntryID);
				// A second event is sent when the email sits in a root search folder.
				if ((folder != null) && (folder.Kind == ZoominFolderKind.SearchFolder) && (folder.IsRoot))
				{
					GASettings.SendNewEmail(AnalyticsEngine.Current, EmailReceivedIn.NotificationBar);
				}
			}

            var changes = email.UpdateStackProperties(stackMembership, stackEvaluationChecksum);
            // When neither membership nor checksum changed, the stacks are not notified and no
            // Notification event is sent.
            if (changes == ZoominMailProperty.None)
            {
                return (true);
            }

			var notifyUser = false;
            lock (StackLock)
            {
                foreach (var stack in Stacks)
                {
                    stack.UpdateEMail(email, changes);

					if (firstTimeEvaluation && IsLoaded)
					{
						// The user is notified only if a stack that is visible in Priority is
						// among the email's new memberships.
						if ((stack.IsVisibilitySet(ZoominBox.Priority) == true) && (stackMembership.Guids.Contains(stack.StackID)))
						{
							notifyUser = true;
						}
					}
                }
            }

			if (notifyUser)
			{
				GASettings.SendNewEmail(AnalyticsEngine.Current, EmailReceivedIn.Notification);
			}

            return (true);
        }


        /// <summary>
        /// Merges a changed copy into the stored email, skipping the properties flagged in except,
        /// and then passes the resulting change flags to every stack.
        /// </summary>
        public Boolean UpdateEMail(ZoominMail change, ZoominMailProperty except)
        {
            ZoominMail email;

            email = EMails.TryGetValue(change.EntryID);
            if (email == null)
            {
                LogManager.Log("Unknown email was updated. We should reload it.");
                return (false);
            }
            else
            {
                // Evaluation parameters are taken from the change only if the stored email has
                // none; existing ones are never replaced.
                if (email.EvaluationParameters == null)
                {
                    email.EvaluationParameters = change.EvaluationParameters;
                }
            }

            var changes = email.UpdateProperties(change, except);
            if (changes == ZoominMailProperty.None)
            {
                return (true);
            }

            lock (StackLock)
            {
                foreach (var stack in Stacks)
                {
                    stack.UpdateEMail(email, changes);
                }
            }

            return (true);
        }
        

        /// <summary>
        /// updatedEmail is set only when Box or IsRead actually changed. It stays null for an
        /// unknown email and for a call that changes nothing, although the latter returns true.
        /// </summary>
        public Boolean UpdateEMail(String entryid, ZoominBox box, Boolean isread, out ZoominMail updatedEmail)
        {
            updatedEmail = null;
            // Get the email from the internal repository.
            ZoominMail email = EMails.TryGetValue(entryid);
            if (email == null)
            {
                LogManager.Log("Unknown email was updated. We should reload it.");
                return (false);
            }

            ZoominMailProperty changes = email.UpdateProperties(box, isread);
            if (changes == ZoominMailProperty.None)
            {
                return (true); // no changes
            }
            
            lock (StackLock)
            {
                foreach (ZoominStack stack in Stacks)
                {
                    stack.UpdateEMail(email, changes);
                }
            }

            updatedEmail = email;
            return (true);
        }


        /// <summary>
        /// Removes the email from every stack before removing it from the collection. Returns false
        /// for a null or empty ID or an unknown one.
        /// </summary>
        public Boolean DeleteEMail(String entryid)
        {
            if (String.IsNullOrEmpty(entryid) == true)
            {
                return (false);
            }

            var email = EMails.TryGetValue(entryid);
            if (email == null)
            {
                return (false);
            }

            // Need to remove this email from all of our stacks first
            lock (StackLock)
            {
                foreach (var stack in Stacks)
                {
                    stack.DeleteEMail(entryid);
                }
            }
            return (EMails.Remove(email.EntryID));
        }

        /// <summary>
        /// Lazy and unlocked. For example, after a stack is added, every email still carrying the
        /// old checksum, and any email at 0, is yielded.
        /// </summary>
        public IEnumerable<ZoominMail> EnumNeedEvalEMails()
        {
            foreach (var email in EMails)
            {
                if (email.StackEvalChecksum != StackContentsChecksum)
                {
                    yield return (email);
                }
            }
        }


        /// <summary>
        /// Builds a new set of all current EntryIDs.
        /// </summary>
        public ZoominStringSet GetEMailEntryIDs()
        {
            var entryids = new ZoominStringSet();

            foreach (var email in EMails)
            {
                entryids.AddString(email.EntryID);
            }
            return (entryids);
        }


        /// <summary>
        /// Holds StackLock for the whole enumeration. An ID in the email's membership that no
        /// longer matches a stack yields null, and an unknown email yields nothing.
        /// </summary>
        public IEnumerable<ZoominStack> EnumEMailStackMembership(String entryid)
        {
            lock (StackLock)
            {
                var email = EMails.TryGetValue(entryid);
                if (email != null)
                {
                    foreach (var id in email.StackMembership)
                    {
                        yield return (Stacks.TryGetValue(id));
                    }
                }
                else
                {
                    ObjectHelper.NOOP(null);
                }
            }
        }

        #endregion EMail Operations
        

        public override String ToString()
        {
            return (String.Format("SMTP: {0} Type: {1} Version: {2}", SmtpAddress, AccountType, ExchangeServerVersion));
        }
    }
}
