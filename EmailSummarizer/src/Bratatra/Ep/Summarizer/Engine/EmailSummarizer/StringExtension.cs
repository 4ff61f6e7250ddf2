/*
 * Adds an ordinal, case-insensitive Contains extension for strings, which the email cleaner uses
 * for most keyword checks.
 */
namespace Bratatra.Ep.Summarizer.Engine.EmailSummarizer
{
    public static class StringExtension
    {
        public static bool ContainsOrdinalIgnoreCase(this string pSource, string pToCheck)
        {
            return pSource.IndexOf(pToCheck, System.StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
