using System;
using System.Collections.Generic;
using System.Linq;
using Vallenex.Core.Utilities;

namespace Vallenex.Core.Common.Model
{
    /// <summary>
    /// Filter for mail filed in one of the given folders, by folder name ignoring case. The XML
    /// type name is the class name, as in stacks already saved.
    /// </summary>
    public class FolderMessageFilter : StackFilterBase
    {
        public FolderMessageFilter()
        {
            Folders = new List<string>();
        }

        public List<string> Folders { get; set; }

        public override bool Evaluate(EvaluationRequestParameters requestParameters)
        {
            return requestParameters.Folder != null
                && Folders.Contains(requestParameters.Folder, StringComparer.OrdinalIgnoreCase);
        }

        public override string GetFilterKey()
        {
            return "Folder: " + GetDefaultTitle();
        }

        public override ZoominResourceRef GetDefaultImage()
        {
            return new ZoominResourceRef(ZoominResourceGroup.Folder, GetDefaultTitle().FastHashCode());
        }

        public override ZoominResourceRef GetBackgroundColor()
        {
            return new ZoominResourceRef(ZoominResourceGroup.Folder, GetDefaultTitle().FastHashCode());
        }

        public override string GetDefaultTitle()
        {
            return string.Join(",", Folders);
        }

        public override string GetFromAddress()
        {
            return string.Empty;
        }
    }
}
