// Stand-in for the OpenTextSummarizer library (not served): only the members that MailSummarizer (003)
// and the summarizer engine (005/Engine) call. It splits a text into sentences and words, stems words
// with the rules of Dictionaries/<language>.txt, ranks words by frequency and scores sentences by
// the frequencies of the words they hold.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace OpenTextSummarizer
{
    public class Dictionary
    {
        readonly HashSet<string> _stopWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        readonly List<List<string[]>> _steps = new List<List<string[]>>();

        /// <summary>
        /// Reads Dictionaries/&lt;language&gt;.txt beside this assembly.
        /// </summary>
        public static Dictionary LoadFromFile(string language)
        {
            string dir = Path.GetDirectoryName(new Uri(typeof(Dictionary).Assembly.CodeBase).LocalPath);
            var rules = new Dictionary();
            List<string[]> step = null;
            foreach (string raw in File.ReadAllLines(Path.Combine(dir, "Dictionaries", language + ".txt")))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line.StartsWith("["))
                {
                    step = line == "[stopwords]" ? null : new List<string[]>();
                    if (step != null)
                        rules._steps.Add(step);
                    continue;
                }
                string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (step == null)
                    rules._stopWords.UnionWith(parts);
                else
                    step.Add(new[] { parts[0], parts.Length > 1 ? parts[1] : string.Empty });
            }
            return rules;
        }

        public bool IsStopWord(string word)
        {
            return _stopWords.Contains(word);
        }

        public string Stem(string word)
        {
            string stem = word.ToLowerInvariant();
            foreach (List<string[]> step in _steps)
            {
                foreach (string[] rule in step)
                {
                    string rest = stem.Length > rule[0].Length ? stem.Substring(0, stem.Length - rule[0].Length) : null;
                    if (stem.EndsWith(rule[0], StringComparison.Ordinal) && rest != null && rest.Length >= 3 && rest.IndexOfAny("aeiouy".ToCharArray()) >= 0)
                    {
                        stem = rest + rule[1];
                        break;
                    }
                }
            }
            return stem;
        }
    }

    public class SummarizerArguments
    {
        public string InputString { get; set; }
    }

    public class Word
    {
        /// <summary>
        /// First form met in the text, with the punctuation around it.
        /// </summary>
        public string Value { get; set; }
        public string Stem { get; set; }
        public int TermFrequency { get; set; }
    }

    public class Sentence
    {
        public string OriginalSentence { get; set; }
        public List<string> Stems { get; set; }
        public double Score { get; set; }
        public bool Selected { get; set; }
    }

    public class Article
    {
        static readonly Regex SentenceBreak = new Regex(@"(?<=[.!?])\s+|\n\s*\n");

        readonly Dictionary _rules;

        public Article(Dictionary rules, SummarizerArguments arguments)
        {
            _rules = rules;
            Sentences = new List<Sentence>();
            WordCounts = new List<Word>();
            ImportantWords = new List<Word>();
        }

        public List<Sentence> Sentences { get; private set; }

        /// <summary>
        /// One entry per stem of a word that is not a stop word, in order of first appearance.
        /// </summary>
        public List<Word> WordCounts { get; private set; }

        /// <summary>
        /// WordCounts by falling frequency; set by Grader.
        /// </summary>
        public List<Word> ImportantWords { get; set; }

        public void ParseText(string text)
        {
            var byStem = new Dictionary<string, Word>();
            foreach (string part in SentenceBreak.Split(text ?? string.Empty))
            {
                string[] tokens = part.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 0)
                    continue;
                var sentence = new Sentence { OriginalSentence = string.Join(" ", tokens), Stems = new List<string>() };
                foreach (string token in tokens)
                {
                    string bare = new string(token.Where(char.IsLetterOrDigit).ToArray());
                    if (bare.Length < 2 || _rules.IsStopWord(bare))
                        continue;
                    string stem = _rules.Stem(bare);
                    Word word;
                    if (!byStem.TryGetValue(stem, out word))
                    {
                        byStem[stem] = word = new Word { Value = token, Stem = stem };
                        WordCounts.Add(word);
                    }
                    word.TermFrequency++;
                    sentence.Stems.Add(stem);
                }
                Sentences.Add(sentence);
            }
        }
    }

    public static class Grader
    {
        /// <summary>
        /// Ranks the words and scores each sentence with the frequencies of its distinct stems.
        /// </summary>
        public static void Grade(Article article, SummarizerArguments arguments)
        {
            article.ImportantWords = article.WordCounts.OrderByDescending(w => w.TermFrequency).ToList();
            var frequency = article.WordCounts.ToDictionary(w => w.Stem, w => w.TermFrequency);
            foreach (Sentence sentence in article.Sentences)
                sentence.Score = sentence.Stems.Distinct().Sum(s => frequency[s]);
        }
    }

    public static class Highlighter
    {
        /// <summary>
        /// Selects the sentences that score at least the mean of the scored ones.
        /// </summary>
        public static void Highlight(Article article, SummarizerArguments arguments)
        {
            var scored = article.Sentences.Where(s => s.Score > 0).ToList();
            if (scored.Count == 0)
                return;
            double mean = scored.Average(s => s.Score);
            foreach (Sentence sentence in scored)
                sentence.Selected = sentence.Score >= mean;
        }
    }

    public class SummarizedDocument
    {
        public List<string> Sentences { get; set; }
    }

    public static class Summarizer
    {
        // No rules are loaded here: callers fall back to Dictionary.LoadFromFile.
        public static Dictionary Rules { get; }

        /// <summary>
        /// The selected sentences, best first.
        /// </summary>
        public static SummarizedDocument CreateSummarizedDocument(Article article, SummarizerArguments arguments)
        {
            return new SummarizedDocument
            {
                Sentences = article.Sentences.Where(s => s.Selected).OrderByDescending(s => s.Score).Select(s => s.OriginalSentence).ToList()
            };
        }
    }
}
