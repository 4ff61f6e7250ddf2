/*
 * Models message filters as a tree: StackFilterBase is the node contract, MessageFilterList holds
 * child filters, and MessageFilterAnd and MessageFilterOr combine those children. Evaluation,
 * keys, titles, images, sender info and category combining all recurse into the children, so a
 * nested list behaves like any other child. Lists take display values from their first child or by
 * joining their children's text. The Description summary splits children into keyword filters,
 * which form the "about" part, and all others, which form the "from" part.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Vallenex.Core.Common.Model {
    /// <summary>
    /// Something to be evaluated against some object. Has to have a default
    /// image resource, as well as a background color.
    /// </summary>
    public abstract class StackFilterBase {

        public abstract bool Evaluate(EvaluationRequestParameters requestParameters);
        public abstract string GetFilterKey();
        public abstract ZoominResourceRef GetDefaultImage();
        public abstract ZoominResourceRef GetBackgroundColor();
        public abstract string GetDefaultTitle();

        public abstract string GetFromAddress();

        /// <summary>
        /// A filter must be able to return a Contact if it only targets one
        /// Contact
        /// </summary>
        /// <returns></returns>
        public virtual BasicContact GetImageRequest() {
            // Default for filters that do not target a single contact.
            return null;
        }

        /// <summary>
        /// A filter must be able to return flags as to penaltize or not
        /// a grouping of StacksFromCategories
        /// </summary>
        /// <returns></returns>
        public virtual StackFilterSender GetSenderInfo() {
            return StackFilterSender.NoSender;
        }

        /// <summary>
        /// No-op by default; list nodes call it after passing the category through their children.
        /// </summary>
        public virtual void CombineCategory(ref StackFilterCategory category) {

        }
    }

    /// <summary>
    /// Base class for an AND Or OR root
    /// </summary>
    public abstract class MessageFilterList : StackFilterBase {

        #region CONSTRUCTORS

        protected MessageFilterList() {
            this.List = new List<StackFilterBase>();
        }
        /// <summary>
        /// The chained constructor creates the list before the children are copied in, in their
        /// given order.
        /// </summary>
        protected MessageFilterList(IEnumerable<StackFilterBase> list)
            : this() {
         
            List.AddRange(list);
        }        

        #endregion CONSTRUCTORS

        #region PROPERTIES

        public List<StackFilterBase> List { get; set; }

        #endregion PROPERTIES

        #region METHODS

        public void Add(StackFilterBase filter) {
            List.Add(filter);
        }

        /// <summary>
        /// The key will start with the sender-filter, and the child
        /// will contain the texts or whatever.
        /// </summary>
        /// <returns></returns>
        protected string GetFilterKey(string operatorName) {

            var sb = new System.Text.StringBuilder();

            bool first = true;
            foreach (var item in this.List) {

                if (!first)
                    sb.Append(" " + operatorName + " ");

                sb.Append(item.GetFilterKey());

                first = false;
            }

            return sb.ToString();
        }

        public override ZoominResourceRef GetDefaultImage() {

            if (List.Count > 0)
                return List.First().GetDefaultImage();

            // Without children, both image and background colour fall back to index 0 of the
            // People group.
            return new ZoominResourceRef(ZoominResourceGroup.People, 0);
        }

        public override ZoominResourceRef GetBackgroundColor() {

            if (List.Count > 0)
                return List.First().GetBackgroundColor();

            return new ZoominResourceRef(ZoominResourceGroup.People, 0);
        }

        /// <summary>
        /// Returns a contact from the first filter that it contains.
        /// </summary>
        /// <returns></returns>
        public override BasicContact GetImageRequest() {

            // Only the first child is asked, so a null from it is returned even if later children
            // could supply a contact.
            if (this.List != null && this.List.Count > 0)
                return this.List.First().GetImageRequest();

            return null;
        }

        public override string GetDefaultTitle() {

            // An empty list reads "EMPTY"; otherwise child titles go one per line.
            if (this.List.Count == 0)
                return "EMPTY";

            var sb = new StringBuilder();

            bool first = true;
            foreach (StackFilterBase filter in this.List) {

                if (!first)
                    sb.Append("\n");

                sb.Append(filter.GetDefaultTitle());

                first = false;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the default title of the filter
        /// </summary>
        /// <returns></returns>
        public string _GetFullDescription() {
            
            return this.GetDefaultTitle();
        }

        public Description GetFullDescription() {
            return new Description(this.GetDefaultFromTitle(), this.GetDefaultFromAddress(), this.GetDefaultAboutTitle());
        }

        public string GetDefaultAboutTitle() {

            // The match is on the exact runtime type, so a subclass of
            // ContainsKeywordMessageFilter is not counted as a keyword filter.
            var keywordFilters = this.List

                .Where(f => f.GetType() == typeof(ContainsKeywordMessageFilter))
                .ToList();

            // Aggregate without a seed throws on an empty sequence, so the empty case returns ""
            // first; titles "x" and "y" join to "x,y" with no space.
            if (keywordFilters.Count == 0)
                return "";

            return keywordFilters.Select(f => f.GetDefaultTitle()).Aggregate((i, j) => i + "," + j);
        }

        public string GetDefaultFromTitle() {

            // Every child that is not exactly a ContainsKeywordMessageFilter counts as a sender
            // filter, including nested lists, which contribute their own joined title.
            var fromFilters = this.List

                .Where(f => f.GetType() != typeof(ContainsKeywordMessageFilter))
                .ToList();

            if (fromFilters.Count == 0)
                return "";

            return fromFilters.Select(f => f.GetDefaultTitle()).Aggregate((i, j) => i + "," + j);
        }

        public string GetDefaultFromAddress() {

            var fromFilters = this.List

                .Where(f => f.GetType() != typeof(ContainsKeywordMessageFilter))
                .ToList();

            if (fromFilters.Count == 0)
                return "";

            // A nested list child contributes an empty entry because its GetFromAddress returns
            // string.Empty: children "p", a list and "q" give "p,,q".
            return fromFilters.Select(f => f.GetFromAddress()).Aggregate((i, j) => i + "," + j);
        }

        public override string GetFromAddress() {
            return string.Empty;
        }

        public override void CombineCategory(ref StackFilterCategory category) {

            // Each child updates the same category through the ref parameter in list order, so a
            // later child sees the changes made by earlier ones.
            foreach (var f in this.List)
                f.CombineCategory(ref category);

            base.CombineCategory(ref category);
        }
        #endregion METHODS

        #region SUBJECTS
        /// <summary>
        /// Used to summarize the most important details of a filter 
        /// </summary>
        public class Description {

            public Description(string from, string fromAddress, string about) {

                this.From = from;
                this.FromAddress = fromAddress;
                this.About = about;
            }

            public string FromAddress {
                get;
                protected set;
            }

            public string From {
                get;
                protected set;
            }

            public string About {
                get;
                protected set;
            }

            public override string ToString() {
                // FromAddress is not part of this text.
                return "From: " + From + ", About: " + About;
            }
        }
        #endregion SUBJECTS
    }

    /// <summary>
    /// A decision tree branch with an "and" operator
    /// </summary>
    public class MessageFilterAnd : MessageFilterList {

        #region OVERRIDE

        public override bool Evaluate(EvaluationRequestParameters requestParameters) {

            // All stops at the first false child; with no children it returns true.
            return this.List.All(stackEvaluationRule => stackEvaluationRule.Evaluate(requestParameters));
        }

        public override string GetFilterKey() {
            return GetFilterKey("AND");
        }

        /// <summary>
        /// Any SingleSender child makes the whole branch SingleSender at once; otherwise any
        /// MultiSender gives MultiSender, and NoSender children and any other value are ignored.
        /// For [MultiSender, SingleSender] the result is SingleSender.
        /// </summary>
        public override StackFilterSender GetSenderInfo() {

            StackFilterSender flag = StackFilterSender.NoSender;
            foreach (var f in this.List) {

                var subflag = f.GetSenderInfo();

                if (subflag == StackFilterSender.NoSender)
                    continue;

                if (subflag == StackFilterSender.SingleSender)
                    return StackFilterSender.SingleSender;

                if (subflag == StackFilterSender.MultiSender) {
                    flag = StackFilterSender.MultiSender;
                }
            }

            return flag;
        }
        #endregion OVERRIDE
    }

    /// <summary>
    /// A decision tree branch with an "or" operator
    /// </summary>
    public class MessageFilterOr : MessageFilterList {

        #region OVERRIDE
        public override bool Evaluate(EvaluationRequestParameters requestParameters) {

            // Any stops at the first true child; with no children it returns false.
            return this.List.Any(stackEvaluationRule => stackEvaluationRule.Evaluate(requestParameters));
        }

        public override string GetFilterKey() {
            return GetFilterKey("OR");
        }
        /// <summary>
        /// Senders accumulate: one SingleSender child gives SingleSender, while a second one or any
        /// MultiSender child gives MultiSender, and only NoSender children leave NoSender. For
        /// [SingleSender, NoSender, SingleSender] the result is MultiSender.
        /// </summary>
        public override StackFilterSender GetSenderInfo() {

            StackFilterSender flag = StackFilterSender.NoSender;
            foreach (var f in this.List) {

                var subflag = f.GetSenderInfo();

                if (subflag == StackFilterSender.NoSender)
                    continue;

                if (subflag == StackFilterSender.MultiSender)
                    return StackFilterSender.MultiSender;

                if (subflag == StackFilterSender.SingleSender) {

                    if (flag == StackFilterSender.NoSender) {
                        flag = StackFilterSender.SingleSender;
                    }
                    else {
                        return StackFilterSender.MultiSender;
                    }
                }
            }

            return flag;
        }
        #endregion OVERRIDE
    }
}
