using System;
using System.Collections.Generic;
using System.Linq;
using Vallenex.Core.Utilities;

namespace Vallenex.Core.Common.Model
{
    /// <summary>
    /// Filter for mail about given words: it matches when every keyword is among the mail's stems,
    /// ignoring case. The XML type name is the class name, as in stacks already saved.
    /// </summary>
    public class ContainsKeywordMessageFilter : StackFilterBase
    {
        public ContainsKeywordMessageFilter()
        {
            Keywords = new List<string>();
        }

        public ContainsKeywordMessageFilter(IEnumerable<string> keywords)
        {
            Keywords = new List<string>(keywords);
        }

        public List<string> Keywords { get; set; }

        public override bool Evaluate(EvaluationRequestParameters requestParameters)
        {
            return Keywords.Count > 0
                && Keywords.All(kw => requestParameters.Stems.Contains(kw, StringComparer.OrdinalIgnoreCase));
        }

        public override string GetFilterKey()
        {
            return "About: " + GetDefaultTitle();
        }

        public override ZoominResourceRef GetDefaultImage()
        {
            return new ZoominResourceRef(ZoominResourceGroup.About, GetDefaultTitle().FastHashCode());
        }

        public override ZoominResourceRef GetBackgroundColor()
        {
            return new ZoominResourceRef(ZoominResourceGroup.About, GetDefaultTitle().FastHashCode());
        }

        /// <summary>
        /// The keywords joined with commas, which GenerateDummyEmail turns into '+'.
        /// </summary>
        public override string GetDefaultTitle()
        {
            return string.Join(",", Keywords);
        }

        public override string GetFromAddress()
        {
            return string.Empty;
        }

        public override void CombineCategory(ref StackFilterCategory category)
        {
            category |= StackFilterCategory.About;
            base.CombineCategory(ref category);
        }
    }
}
