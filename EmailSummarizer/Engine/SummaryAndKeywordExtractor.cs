using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bratatra.EP.Summarizer.Engine.Interface;
using OpenTextSummarizer;

namespace Bratatra.EP.Summarizer.Engine.OpenTextSummarizer
{
    /// <summary>
    /// Summary and keywords of a text through OpenTextSummarizer: the best graded sentences, and the
    /// important words without punctuation, stop words or repeats, ranked by frequency or by TF-IDF.
    /// </summary>
    public class SummaryAndKeywordExtractor : ISummaryAndKeywordExtractor
    {
        private const int SUMMARY_SENTENCES = 3;

        private readonly Dictionary _rules;

        public SummaryAndKeywordExtractor()
        {
            _rules = global::OpenTextSummarizer.Summarizer.Rules ?? Dictionary.LoadFromFile("en");
        }

        public List<IKeyword> GetSummaryAndKeywords(TextReader pTextReader, bool pUseTFIDF, out string pSummary)
        {
            Article article = Analyze(pTextReader.ReadToEnd());
            pSummary = Summarize(article);
            return Keywords(article, pUseTFIDF);
        }

        public List<IKeyword> GetKeywords(TextReader pTextReader, bool pUseTFIDF)
        {
            return Keywords(Analyze(pTextReader.ReadToEnd()), pUseTFIDF);
        }

        public string GetSummary(TextReader pTextReader, bool pUseTFIDF)
        {
            return Summarize(Analyze(pTextReader.ReadToEnd()));
        }

        /// <summary>
        /// Takes up to pCount words in the given order, trimmed of punctuation, skipping stop words,
        /// numbers and words already taken (ignoring case).
        /// </summary>
        public static List<IKeyword> GetDistinctKeywordsWithoutPunctuation(IEnumerable<Word> pWords, Dictionary pRules, int pCount)
        {
            List<IKeyword> keywords = new List<IKeyword>();
            HashSet<string> taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Word word in pWords)
            {
                if (keywords.Count >= pCount)
                {
                    break;
                }

                string value = new string(word.Value.SkipWhile(c => !char.IsLetterOrDigit(c)).Reverse().SkipWhile(c => !char.IsLetterOrDigit(c)).Reverse().ToArray());
                if (!value.Any(char.IsLetter) || pRules.IsStopWord(value) || !taken.Add(value))
                {
                    continue;
                }

                keywords.Add(new Keyword { UnformattedWord = word.Value, Value = value, Stem = word.Stem, TermFrequency = word.TermFrequency, Index = keywords.Count });
            }
            return keywords;
        }

        private Article Analyze(string pText)
        {
            SummarizerArguments arguments = new SummarizerArguments { InputString = pText };
            Article article = new Article(_rules, arguments);
            article.ParseText(pText);
            Grader.Grade(article, arguments);
            Highlighter.Highlight(article, arguments);
            return article;
        }

        private string Summarize(Article pArticle)
        {
            SummarizedDocument document = global::OpenTextSummarizer.Summarizer.CreateSummarizedDocument(pArticle, new SummarizerArguments());
            return string.Join(Environment.NewLine, document.Sentences.Take(SUMMARY_SENTENCES));
        }

        /// <summary>
        /// With TF-IDF each sentence counts as a document: a word's frequency is weighted by
        /// 1 + ln(sentences / sentences holding it), so words spread over the text weigh less than
        /// words repeated in few sentences.
        /// </summary>
        private List<IKeyword> Keywords(Article pArticle, bool pUseTFIDF)
        {
            IEnumerable<Word> ranked = pArticle.ImportantWords;
            Dictionary<string, double> weights = pArticle.ImportantWords.ToDictionary(w => w.Stem, w => (double)w.TermFrequency);
            if (pUseTFIDF)
            {
                foreach (Word word in pArticle.ImportantWords)
                {
                    int holding = pArticle.Sentences.Count(s => s.Stems.Contains(word.Stem));
                    weights[word.Stem] = word.TermFrequency * (1 + Math.Log((double)pArticle.Sentences.Count / holding));
                }
                ranked = pArticle.ImportantWords.OrderByDescending(w => weights[w.Stem]).ToList();
            }

            List<IKeyword> keywords = GetDistinctKeywordsWithoutPunctuation(ranked, _rules, int.MaxValue);
            foreach (Keyword keyword in keywords)
            {
                keyword.TermFrequency = weights[keyword.Stem];
            }
            return keywords;
        }
    }
}
