/*
 * Turns a mail's subject and body into cleaned plain text and, unless only filtering is requested,
 * into an OpenTextSummarizer article and summarized document. The constructor does all the work:
 * it puts the subject in front of the body, filters the text with EmailContentsCleaner, then
 * parses, grades and highlights the full filtered text. The summary sentences come from a second
 * article built from the cleaner's first part when that part differs from the full text.
 * GetSummary, GetKeywords and GetStems read _sumdoc and _article, which are set only when
 * performTextFilteringOnly is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using OpenTextSummarizer;
using Bratatra.EP.Summarizer.Engine.OpenTextSummarizer;

namespace Vallenex.Summarizer
{
    public class MailSummarizer
    {
        /// <summary>
        /// Shared by every instance and loaded by the first one that summarizes;
        /// OpenTextSummarizer.Summarizer.Rules is used when it is set, otherwise the "en"
        /// dictionary file.
        /// </summary>
        private static Dictionary _rules;
        private readonly Article _article;
        private readonly SummarizedDocument _sumdoc;

        public MailSummarizer(string pPlainBodyText, string pSubject, MailAddress pSender, bool performTextFilteringOnly = false)
        {
            // A blank subject leaves the body alone; otherwise the subject, ending in a period,
            // becomes the first line so it is parsed as a sentence of the text.
            if (string.IsNullOrWhiteSpace(pSubject))
                MailText = pPlainBodyText;
            else
                MailText = GetContentToQuery(pSubject, pPlainBodyText);

            Bratatra.Ep.Summarizer.Engine.EmailSummarizer.EmailContentsCleaner mailCleaner = new Bratatra.Ep.Summarizer.Engine.EmailSummarizer.EmailContentsCleaner(MailText, pSender, Bratatra.Ep.Summarizer.Engine.EmailSummarizer.EmailContentsCleaner.ProcessMailPart.NextFewLeadingLines);

            mailCleaner.MAX_LINE_LENGTH_TO_AVOID_BOMBS = 65536;
            MailText = mailCleaner.GetFilteredText();

            if (!performTextFilteringOnly)
            {
                // The cleaner's filtered first part, which is compared with MailText below to
                // decide which article feeds the summary.
                SummarizerText = mailCleaner.GetFilteredFirstPart();

                var arguments = new SummarizerArguments();

                arguments.InputString = MailText;

                if (_rules == null)
                    _rules = OpenTextSummarizer.Summarizer.Rules ?? Dictionary.LoadFromFile("en");

                // Keywords and stems always come from this article over the whole filtered text,
                // even when the summary uses only the first part.
                _article = new Article(_rules, arguments);
                _article.ParseText(MailText);
                Grader.Grade(_article, arguments);
                Highlighter.Highlight(_article, arguments);

                if (SummarizerText != MailText)
                {
                    arguments.InputString = SummarizerText;
                    var ftArticle = new Article(_rules, arguments);
                    ftArticle.ParseText(SummarizerText);
                    Grader.Grade(ftArticle, arguments);
                    Highlighter.Highlight(ftArticle, arguments);

                    _sumdoc = OpenTextSummarizer.Summarizer.CreateSummarizedDocument(ftArticle, arguments);
                }
                else
                    _sumdoc = OpenTextSummarizer.Summarizer.CreateSummarizedDocument(_article, arguments);
            }
        }

        public string MailText { get; private set; }
        public string SummarizerText { get; private set; }

        public string GetSummary(int maxLines = 3)
        {
            // Takes at most maxLines sentences, 3 by default, so a shorter document gives fewer
            // lines.
            var summarizedMail = string.Join(System.Environment.NewLine, _sumdoc.Sentences.Take(maxLines));
            //Important: For business mail we require to have no tabs in the summary.
            return summarizedMail.Replace('\t', ' ');
        }

        public List<string> GetKeywords(int count)
        {
            var res = SummaryAndKeywordExtractor.GetDistinctKeywordsWithoutPunctuation(_article.ImportantWords, _rules, count);
            return res.Select(keyword => keyword.ToString()).ToList();
        }

        public List<string> GetStems()
        {
            return _article.WordCounts.Select(wrd => wrd.Stem).ToList();
        }

        /// <summary>
        /// A blank subject gives "."; otherwise it is trimmed and a period is added only if
        /// missing, so " Hi " becomes "Hi." and "Done." stays "Done.".
        /// </summary>
        private static string TerminateSubjectWithPeriod(string pSubject)
        {
            if (string.IsNullOrWhiteSpace(pSubject))
                return ".";

            pSubject = pSubject.Trim();

            if (!pSubject.EndsWith("."))
                pSubject = pSubject + ".";

            return pSubject;
        }

        public static string GetContentToQuery(string subject, string body)
        {
            return TerminateSubjectWithPeriod(subject) + "\r\n" + body;
        }
    }
}
