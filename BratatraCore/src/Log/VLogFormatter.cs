using System;

namespace Bratatra.Core.Log
{
	/// <summary>
	/// Turns an entry into one text for listeners and analytics.
	/// </summary>
	public abstract class VLogFormatter
	{
		public abstract string FormatEntry(VLogEntry entry);
	}

	/// <summary>
	/// Format is a composite format over {0} time, {1} level, {2} type name, {3} thread id and
	/// {4} text; the exception and the stack, when present, follow on their own lines.
	/// </summary>
	public class StandardVLogFormatter : VLogFormatter
	{
		private string _format = "{0:yyyy-MM-dd H:mm:ss.fff} [{3:00}] {1} {2}: {4}";

		public string Format { get { return _format; } set { _format = value; } }

		public override string FormatEntry(VLogEntry entry)
		{
			string text = GetBaseFormattedEntry(entry);
			if (entry.Exception != null) text += Environment.NewLine + entry.Exception;
			if (entry.Stack.Length > 0) text += Environment.NewLine + entry.Stack;
			return text;
		}

		protected virtual string GetBaseFormattedEntry(VLogEntry entry)
		{
			return string.Format(Format, entry.DateTime, entry.Level, entry.Type.Name, entry.ThreadID, entry.Text);
		}
	}
}
