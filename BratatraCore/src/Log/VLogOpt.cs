/*
 * Bit flags selecting per-entry extras; CallStck is the same bit as StackTrace.
 */
using System;

namespace Bratatra.Core.Log
{
	[Flags]
	public enum VLogOpt
	{
		None = 0,
		StackTrace = 0x01,
		Analytics = 0x02,
		FileLine = 0x04,
		CallStck = StackTrace,
	}
}
