/*
 * Read-only view of an extracted keyword: unformatted and formatted text, stem, term frequency and
 * index.
 */
using System.Runtime.InteropServices;

namespace Bratatra.EP.Summarizer.Engine.Interface
{
	[ComVisible(false)]
	public interface IKeyword
	{
		string UnformattedWord { get; }
		string Value { get; }
		string Stem { get; }
		double TermFrequency { get; }
		int Index { get; }
	}
}
