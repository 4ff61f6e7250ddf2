/*
 * Carries a mail through summarization: a request holds the subject, sender, body and keyword
 * count, and MessageSummarizer hands them to MailSummarizer and copies the summary, keywords,
 * sorted stems and filtered text into a result. PerformSummarization first cuts out any summary
 * block that was inserted earlier, then converts HTML to text, so an old summary is not summarized
 * again. PerformPlainTextConversion runs only the HTML conversion and the text filtering.
 * InsertSummaryInHtml and RemoveSummaryFromHtml work as a pair through the start and end comment
 * tags that mark the inserted block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vallenex.Core.Utilities;
using System.Net.Mail;
using Vallenex.Core;
using System.Text.RegularExpressions;
using Vallenex.Summarizer;
using HtmlAgilityPack;
using Vallenex.Core.Common.Model;

namespace Vallenex.Summarizer
{
    #region classes request/result
    public class MessageSummarizerRequest
    {
        string _body;
        public MessageSummarizerRequest() { }
        public ZoominSummarizerVersion Version { get; set; }
        public string Subject { get; set; }

        public SmtpAddress From { get; set; }

        public string Body
        {
            get { return _body; }
            // A null body is stored as an empty string; any other value goes through CleanString.
            set { _body = value == null ? string.Empty : value.CleanString(); }
        }

        public bool BodyTextIsHtml { get; set; }

        /// <summary>
        /// Starts at DefaultKeywordCount, 4, unless the caller sets it.
        /// </summary>
        int _keywordcount = MessageSummarizerResult.DefaultKeywordCount;
        public int KeywordCount
        {
            get { return _keywordcount; }
            set { _keywordcount = value; }
        }
    }

    public class MessageSummarizerResult
    {
        public const int DefaultKeywordCount = 4;

        public ZoominSummarizerVersion Version { get; set; }
        public string Summary { get; set; }
        public string FilteredText { get; set; }

        ZoominStringSet _keywordsSet;
        public ZoominStringSet KeyworsdSet
        {
            get
            {
                // Built from Keywords on the first read and then cached, so a later change to
                // Keywords does not reach this set unless the setter is used; StemsSet and
                // BigramsSet work the same way.
                return _keywordsSet ?? (_keywordsSet = new ZoominStringSet(Keywords));
            }
            set { _keywordsSet = value; }
        }

        ZoominStringSet _stemsSet;
        public ZoominStringSet StemsSet
        {
            get
            {
                return _stemsSet ?? (_stemsSet = new ZoominStringSet(Stems));
            }
            set { _stemsSet = value; }
        }

        ZoominStringSet _bigramsSet;
        public ZoominStringSet BigramsSet
        {
            get
            {
                return _bigramsSet ?? (_bigramsSet = new ZoominStringSet(Bigrams));
            }
            set { _bigramsSet = value; }
        }

        public List<string> Keywords { get; set; }

        List<string> _stems;
        public List<string> Stems
        {
            get { return _stems; }
            set
            {
                // Each stem is trimmed and the list sorted with the default string comparer; null
                // clears the list.
                if (value != null)
                {
                    //trim stems
                    _stems = new List<string>();

                    foreach (string stm in value) _stems.Add(stm.Trim());
                    _stems.Sort();
                }
                else _stems = null;
            }
        }

        /// <summary>
        /// List of relevant Word-bigrams
        /// </summary>
        public List<string> Bigrams { get; set; }

        public string CommaSeparatedKeywords { get { return Keywords.ListToCommaSeparatedString(); } }
        /// <summary>
        /// Stems in C.S.V. format
        /// </summary>
        public string CommaSeparatedStems { get { return Stems.ListToCommaSeparatedString(); } }

        /// <summary>
        /// Bigrams in C.S.V. format
        /// </summary>
        public string CommaSeparatedBigrams { get { return Bigrams.ListToCommaSeparatedString(); } }

        /// <summary>
        /// Creates a List of both keywords and bigrams in the right order, so that the back-end reads them correctly.
        /// </summary>
        /// <returns></returns>
        public List<string> GetKeywordsAndBigramList()
        {
            return GetKeywordsAndBigramList(Keywords, Bigrams);
        }

        /// <summary>
        /// Keywords come first and bigrams are appended; when both together exceed 4, the lowest
        /// ranked keywords are dropped. Example: keywords [a,b,c,d] and bigrams [x,y] give 6 &gt;
        /// 4, so Take(2) keeps [a,b] and the result is [a,b,x,y]. With no bigrams the keywords come
        /// back unchanged whatever their count, and with more than 4 bigrams Take gets a negative
        /// count and returns nothing, so only the bigrams remain.
        /// </summary>
        public static List<string> GetKeywordsAndBigramList(List<string> keywords, List<string> bigrams)
        {
            var kwlist = new List<string>();
            kwlist.AddRange(keywords);

            if(bigrams.Count > 0)
            {
                //Check if we have more kws and bigrams than the cap of 4.
                if (kwlist.Count + bigrams.Count > DefaultKeywordCount)
                {
                    //Remove lowest keywords since we already have a list ordered based on ranking
                    kwlist = kwlist.Take(DefaultKeywordCount - bigrams.Count).ToList();
                }

                //Add the bigrams to the list of keywords
                kwlist.AddRange(bigrams);
            }

            return kwlist;
        }

        public bool SummaryIsRelevant { get; set; }
    }

    #endregion
    public class MessageSummarizer
    {
        public const string VallenexSummaryStartTag = "<!--VallenexSummary-->";
        private const string VallenexSummaryEndTag = "<!--EndVallenexSummary-->";

        /// <summary>
        /// Convert summarizer text to plain text
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public MessageSummarizerResult PerformPlainTextConversion(MessageSummarizerRequest request)
        {
            var messageText = request.Body;

            //Convert the Html to text if the it is incoming as html.
            if (request.BodyTextIsHtml)
            {
                using (var timer = new Vallenex.Core.TimeLogger("Html to text"))
                {
                    var conv = new HtmlToText();
                    messageText = conv.ConvertHtml(messageText);
                }
            }
            
            var result = new MessageSummarizerResult();

            // A request without a sender passes a null address to MailSummarizer.
            var addr = request.From != null ? request.From.MailAddress : null;

            using (var timer = new Vallenex.Core.TimeLogger("Message Plain Text conversion from " + addr))
            {
                // The true flag limits MailSummarizer to filtering, so only MailText is read
                // afterwards.
                var mailSummarizer = new MailSummarizer(messageText, request.Subject, addr, true);              
                result.FilteredText = mailSummarizer.MailText;
            }

            return result;
        }

        /// <summary>
        /// The result depends only on the summary being non-empty.
        /// </summary>
        bool IsSummaryRelevant(String Summary, String Subject, string FilteredText)
        {
            bool check = true;
            if (check) check = Summary.Length > 0;

            return check;
        }

        /// <summary>
        /// Perform summarization and keyword extraction processing with given request's parameters.
        /// </summary>
        /// <param name="request">Request containing all required summary,keyword parameters</param>
        /// <returns>Summarization result</returns>
        public MessageSummarizerResult PerformSummarization(MessageSummarizerRequest request)
        {
            // A null request gives an empty result with every field unset.
            if (request == null) return new MessageSummarizerResult();

            //copy from request into local var...            
            var messageText = request.Body;

            if (!string.IsNullOrEmpty(messageText))
            {
                // Runs before the HTML conversion, while the comment markers are still in the
                // text.
                messageText = RemoveSummaryFromHtml(messageText);

                //Convert the Html to text if the it is incoming as html.
                if (request.BodyTextIsHtml)
                {
                    var conv = new HtmlToText();

                    messageText = conv.ConvertHtml(messageText);
                }
            }
            else
                messageText = string.Empty;
            
            var result = new MessageSummarizerResult();

            var addr = request.From != null ? request.From.MailAddress : null;

            // Bigrams is not filled here, so BigramsSet and GetKeywordsAndBigramList see whatever
            // a caller assigns later.
            var mailSummarizer = new MailSummarizer(messageText, request.Subject, addr);

            var summary = mailSummarizer.GetSummary();
            summary = summary.Trim();
            summary = summary.TrimEnd('\n');

            result.Summary = summary;

            result.Keywords = mailSummarizer.GetKeywords(request.KeywordCount);

            var stems = mailSummarizer.GetStems();
            // The stems are sorted here and again by the Stems setter after trimming.
            stems.Sort();
            result.Stems = stems;

            result.FilteredText = mailSummarizer.MailText;

            result.SummaryIsRelevant = IsSummaryRelevant(summary, request.Subject, result.FilteredText);

            //Fill in version.
            result.Version = request.Version;
            
            return result;
        }

        /// <summary>
        /// Removes only the first marked block, and only when the start tag sits after position 0
        /// and an end tag is found after it. Example:
        /// "A&lt;!--VallenexSummary--&gt;S&lt;!--EndVallenexSummary--&gt;B" becomes "AB"; any other
        /// input comes back unchanged.
        /// </summary>
        public static string RemoveSummaryFromHtml(string bodyHtml)
        {
            int start = bodyHtml.IndexOf(VallenexSummaryStartTag, System.StringComparison.Ordinal);
            int end = 0;
            if (start > 0)
                end = bodyHtml.IndexOf(VallenexSummaryEndTag, System.StringComparison.Ordinal);

            if (start > 0 && end > 0 && start < end)
            {
                var newBody = bodyHtml.Substring(0, start);
                newBody = newBody + bodyHtml.Substring(end + VallenexSummaryEndTag.Length);
                return newBody;
            }
            return bodyHtml;
        }

        /// <summary>
        /// Removes any earlier summary, fills summaryformat's placeholder with the summary after
        /// turning "\n" into "&lt;br&gt;", wraps it in the marker tags and inserts it right after
        /// the first body tag. Without a body tag the old summary is still removed but nothing is
        /// inserted.
        /// </summary>
        public static string InsertSummaryInHtml(string bodyHtml, string summary, string summaryformat)
        {
            //firt remove old summary
            bodyHtml = RemoveSummaryFromHtml(bodyHtml);

            //inserting should be after the body tag.
            //replace summary linebreaks with <br>
            var summaryHtml = VallenexSummaryStartTag + string.Format(summaryformat ,summary.Replace("\n", "<br>")) + VallenexSummaryEndTag;

            // Matches the opening body tag in any case, with or without attributes.
            var bodytag = System.Text.RegularExpressions.Regex.Match(bodyHtml, "<body[^>]*>",
                                                                      RegexOptions.IgnoreCase);
            if (bodytag.Success)
            {
                return bodyHtml.Insert(bodytag.Index + bodytag.Length, summaryHtml);
            }

            return bodyHtml;
        }
    }
}
