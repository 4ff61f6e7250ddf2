/*
 * Holds the regular expressions used to spot links, email addresses, phone numbers, domains and
 * common footer lines in email text. Each is a public static Regex built once with Compiled and
 * IgnoreCase, so all callers share one instance.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace Bratatra.Ep.Summarizer.Engine.EmailSummarizer
{
    /// <summary>
    /// Class to hold set of common regular expressions to be used in one place
    /// Frequently used regular expressions
    /// </summary>
    public static class CommonRegularExpression
    {
        /// <summary>
        /// A scheme or prefix followed by a run of URL characters or percent escapes such as "%2F";
        /// surrounding double quotes are included in the match.
        /// </summary>
        public static Regex LinkRegex
            = new Regex(
                @"""?((((https?|ftps?|gopher|telnet|nntp)://)|(mailto:|news:))(%[0-9A-Fa-f]{2}|[-()_.!~*';/?:@&=+$,A-Za-z0-9])+)([).!';/?:,][[:blank:]])?""?",
                RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Needs at least one dotted label and a final label of 2 to 7 letters after the @, so
        /// "a@b" does not match.
        /// </summary>
        public static Regex EmailRegex
            = new Regex(
                @"""?[a-zA-Z0-9+&*-]+(?:\.[a-zA-Z0-9_+&*-]+)*@(?:[a-zA-Z0-9-]+\.)+[a-zA-Z]{2,7}""?",
                RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Ten digits grouped 3-3-4 with optional non-digits between, e.g. "(555) 123-4567"; a bare
        /// run of ten digits matches too.
        /// </summary>
        public static Regex UsPhoneRegex
            = new Regex(
                @"\D?(\d{3})\D?\D?(\d{3})\D?(\d{4})",
                RegexOptions.Compiled | RegexOptions.IgnoreCase);

        public static Regex WWWRegex
            = new Regex(
                @"""?\s*?www\.[A-Za-z0-9-.]+""?",
                RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// With IgnoreCase, [A-Z]{2} accepts any two-letter final label.
        /// </summary>
        public static Regex PopularDomainRegex
            = new Regex(
                @"(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+(?:[A-Z]{2}|com|org|net|gov|mil|biz|info|mobi|name|aero|jobs|museum|co\.uk)\b",
                RegexOptions.Compiled | RegexOptions.IgnoreCase);

        public static Regex AntivirusFooterRegex1
            = new Regex(
                @"\s*(checked by|information from)\s+(eset|nod32|avg)",
                RegexOptions.Compiled | RegexOptions.IgnoreCase);
        
        public static Regex AntivirusFooterRegex2
            = new Regex(
                @".*(version:)\s+([0-9]+\.[0-9]+\.*[0-9]*).*(virus)",
                RegexOptions.Compiled | RegexOptions.IgnoreCase);

        public static Regex AntivirusFooterRegex3
            = new Regex(
                @".*(nod32).+(information)",
                RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// "sent from" must come before the device name on the same line.
        /// </summary>
        public static Regex DeviceFooter
            = new Regex(
                @".*(sent from).+(blackberry|ipad|iphone|android)",
                RegexOptions.Compiled | RegexOptions.IgnoreCase);

        public static Regex ImageTags
            = new Regex(
                @"\s+(image)[0-9_]+\.(png|gif|jpg|jpeg)",
                RegexOptions.Compiled | RegexOptions.IgnoreCase);
    }
}
