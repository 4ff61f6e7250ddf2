using System.Linq;

namespace Vallenex.Core.Common.Model
{
    /// <summary>
    /// Represents the different versions of the Zoomin summarizer, the one responsible for extracting the keywords and entities from an email and returns the tile list. 
    /// </summary>
    public enum ZoominSummarizerVersion
    {
        /// <summary>
        /// The email was not send through the tile summarizer.
        /// </summary>
        NotSummarized = 0,

        /// <summary>
        /// First version that is released to production.
        /// </summary>
        Version1 = 1,

        /// <summary>
        /// The latest version of the summarizer, use this when asking for a new version of the tile generation
        /// </summary>
        Latest = Version1,

        /// <summary>
        /// No version stored: the email counts as not summarized.
        /// </summary>
        Undefined = NotSummarized
    }
}
