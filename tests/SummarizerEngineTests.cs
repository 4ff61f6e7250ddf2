using System;
using Bratatra.EP.Summarizer.Engine.Interface;
using Xunit;

namespace Tests
{
	public class SummarizerEngineTests
	{
		[Fact]
		public void ImplementationTypeParsesItsNameAndRefusesOthers()
		{
			Assert.Same(SummaryAndKeywordExtractorImplementationType.OpenTextSummarizer, SummaryAndKeywordExtractorImplementationType.ValueOf("opentextsummarizer"));
			Assert.Throws<ArgumentException>(() => SummaryAndKeywordExtractorImplementationType.ValueOf("other"));
		}
	}
}
