/*
 * Contract for extracting a summary, keywords or both from text read through a TextReader, each
 * call taking the same boolean flag.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Bratatra.EP.Summarizer.Engine.Interface
{
	[ComVisible(false)]
	public interface ISummaryAndKeywordExtractor
	{
		/// <summary>
		/// Returns the keywords and passes the summary back through the out parameter.
		/// </summary>
		List<IKeyword> GetSummaryAndKeywords(TextReader pTextReader, bool pUseTFIDF, out string pSummary);

		List<IKeyword> GetKeywords(TextReader pTextReader, bool pUseTFIDF);

		string GetSummary(TextReader pTextReader, bool pUseTFIDF);
	}
}
