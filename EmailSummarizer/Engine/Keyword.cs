using Bratatra.EP.Summarizer.Engine.Interface;

namespace Bratatra.EP.Summarizer.Engine.OpenTextSummarizer
{
    /// <summary>
    /// A keyword found by SummaryAndKeywordExtractor; its text is Value.
    /// </summary>
    public class Keyword : IKeyword
    {
        public string UnformattedWord { get; set; }
        public string Value { get; set; }
        public string Stem { get; set; }
        public double TermFrequency { get; set; }
        public int Index { get; set; }

        public override string ToString()
        {
            return Value;
        }
    }
}
