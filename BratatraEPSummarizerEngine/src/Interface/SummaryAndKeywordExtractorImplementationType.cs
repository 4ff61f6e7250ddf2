/*
 * Fixed set of extractor implementations, each holding a relative DLL path; the private
 * constructor limits instances to the static fields, and ValueOf maps a name to one.
 */
using System;
using System.Reflection;

namespace Bratatra.EP.Summarizer.Engine.Interface
{
	[Obfuscation(Exclude = true)]
	public class SummaryAndKeywordExtractorImplementationType
	{
		public static readonly SummaryAndKeywordExtractorImplementationType
			OpenTextSummarizer = new SummaryAndKeywordExtractorImplementationType("Bratatra.EP.Summarizer.Engine.OpenTextSummarizer.dll");

		public string RelativeDllPath
		{
			get;
			private set;
		}

		private SummaryAndKeywordExtractorImplementationType(string pRelativeDllPath)
		{
			RelativeDllPath = pRelativeDllPath;
		}

		public static SummaryAndKeywordExtractorImplementationType ValueOf(string pTypeName)
		{
			// Matching ignores case under the current culture, so "opentextsummarizer" works; null
			// or empty names fall through to the exception.
			if (!string.IsNullOrEmpty(pTypeName) && pTypeName.Equals("OpenTextSummarizer", StringComparison.CurrentCultureIgnoreCase))
			{
				return OpenTextSummarizer;
			}

			throw new ArgumentException(
				string.Format("'{0}' is not a value of {1}", pTypeName, typeof (SummaryAndKeywordExtractorImplementationType).Name),
				"pTypeName");
		}
	}
}
