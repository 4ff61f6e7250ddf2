/*
 * Severity of a log entry, declared from least to most severe.
 */
namespace Bratatra.Core.Log
{
	public enum VLogLevel
	{
		Debug,
		Info,
		Warning,
		Error,
	}
}
