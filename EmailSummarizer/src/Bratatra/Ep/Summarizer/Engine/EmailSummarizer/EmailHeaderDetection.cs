/*
 * Finds runs of consecutive lines that look like email headers or reply introductions. Each run is
 * reported as a TextBlockLocation whose Offset is the index of its first line and whose Count is
 * its number of lines. Every line after the first is tested against four lists, each with its own
 * matcher: a keyword at the start of the line, anywhere in it, at its end, or a regex. A line that
 * matches none of them closes the current run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Bratatra.Ep.Summarizer.Engine.EmailSummarizer
{
    /// <summary>
    /// Email header detection logic
    /// </summary>
    public class EmailHeaderDetection : ITextBlockLocator
    {
        /// <summary>
        /// Matched only at the start of a line, ignoring case, so "re: plan" counts but "about Re:"
        /// does not.
        /// </summary>
        private string[] _lineBeginningHeaderKeywords = new string[] { 
            "Subject:", "From:", "Date:", "Re:", "CC:",
            "BCC:", "To:", "Sent:", "Importance:", "In article", 
            "In message", "----- Forwarded Message -----" };

        /// <summary>
        /// Matched anywhere in the line once both sides are upper-cased.
        /// </summary>
        private string[] _withinLineHeaderKeywords = new string[]
            {
                "original message", "Fwd:", "-----Original Message", "\u00A0 _____ \u00A0"
            };

        /// <summary>
        /// Matched at the end of the line after upper-casing, so "On Monday, someone wrote:"
        /// qualifies.
        /// </summary>
        private string[] _lineEndingHeaderKeywords = new string[] { 
            "wrote:", "said:", "wrote: -----" };

        // Regexps
        private string[] _regexes = new string[] 
        { 
            @"(Entered)(\s+)(on)(\s+)((?:(?:[0-2]?\d{1})|(?:[3][01]{1}))[-:\/.](?:[0]?[1-9]|[1][012])[-:\/.](?:(?:[1]{1}\d{1}\d{1}\d{1})|(?:[2]{1}\d{3})))(?![\d])(\s+)(at).*?([\w-+]+(?:\.[\w-+]+)*@(?:[\w-]+\.)+[a-zA-Z]{2,7})(:)"
        };


        #region ITextBlockLocator Members

        /// <summary>
        /// We are public.
        /// </summary>
        /// <param name="pText"></param>
        /// <returns></returns>
        public List<TextBlockLocation> LocateTextBlocks(string pText)
        {
            return LocateHeaders(pText);
        }

        #endregion

        /// <summary>
        /// Given string pEmailBody, this attempts to detect the headers in the following string, returning a TextBlockLocations enumeration
        /// </summary>
        /// <param name="pEmailBody"></param>
        /// <returns></returns>
        private List<TextBlockLocation> LocateHeaders(string pEmailBody)
        {
            // Section 1. Lines with header-type keywords
            List<TextBlockLocation> textBlockLocations = new List<TextBlockLocation>();
            // Empty lines are kept, so array indices equal line numbers; the returned offsets are
            // line indices, not character positions.
            string[] emailBodyLines = pEmailBody.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            // bFirstHeaderLine says whether the next matching line starts a new run, and
            // nextOffset and nextCount describe the run being built.
            bool bFirstHeaderLine = true;
            int nextOffset = 0;
            int nextCount = 0;

            int i;
            // The loop starts at index 1, so the first line is never reported as a header.
            for (i = 1; i < emailBodyLines.Length; i++ )
            {
                string emailLine = emailBodyLines[i];

                if (IsEmailHeaderLine(emailLine, _lineBeginningHeaderKeywords, (pLine, pHeader) => pLine.StartsWith(pHeader, true, null)) ||
                    IsEmailHeaderLine(emailLine, _withinLineHeaderKeywords, (pLine, pHeader) => pLine.ToUpper().Contains(pHeader.ToUpper())) ||
                    IsEmailHeaderLine(emailLine, _lineEndingHeaderKeywords, (pLine, pHeader) => pLine.ToUpper().EndsWith(pHeader.ToUpper(), StringComparison.Ordinal)) ||
                    IsEmailHeaderLine(emailLine, _regexes, (pLine, pRegEx) => Regex.IsMatch(pLine, pRegEx)))
                {
                    nextOffset = bFirstHeaderLine ? i : nextOffset;
                    nextCount++;

                    bFirstHeaderLine = false;
                }
                else if (nextCount > 0)
                {
                    textBlockLocations.Add(new TextBlockLocation(nextOffset, nextCount));
                    bFirstHeaderLine = true;
                    nextCount = 0;
            }
            }

            // Emits a run that reaches the last line, since the loop never closes it.
            if (nextCount > 0)
            {
                textBlockLocations.Add(new TextBlockLocation(nextOffset, nextCount));
            }

            return textBlockLocations;
        }

        /// <summary>
        /// Detection of a header line based using the specified header keywords and predicate comparison.
        /// </summary>
        /// <param name="pEmailLine"></param>
        /// <param name="pHeaderKeywords"></param>
        /// <param name="pPredicate"></param>
        /// <returns></returns>
        private bool IsEmailHeaderLine(string pEmailLine, string[] pHeaderKeywords, Func<string, string, bool> pPredicate)
        {
            // Returns on the first keyword the predicate accepts; an empty list gives false.
            foreach(string headerKeyword in pHeaderKeywords)
            {
                if (pPredicate(pEmailLine, headerKeyword))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
