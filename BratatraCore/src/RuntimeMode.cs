/*
 * The run modes Runtime.Mode can report; Production is its default.
 */
namespace Bratatra.Core
{
	public enum RuntimeMode
	{
		Debug,
		Internal,
		Production,
	}
}
