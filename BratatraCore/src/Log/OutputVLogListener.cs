using System;
using System.IO;

namespace Bratatra.Core.Log
{
	/// <summary>
	/// Writes each entry, formatted, to the debugger output and/or the console as chosen at
	/// construction, and to StreamWriter while one is set.
	/// </summary>
	public class OutputVLogListener : VLogListener
	{
		private readonly bool _debug;
		private readonly bool _console;
		private readonly object _lock = new object();
		private VLogFormatter _fmt;

		public OutputVLogListener(bool debug, bool console)
		{
			_debug = debug;
			_console = console;
		}

		public VLogFormatter Formatter
		{
			get { return _fmt ?? (_fmt = new StandardVLogFormatter()); }
			set { _fmt = value; }
		}

		public StreamWriter StreamWriter { get; set; }

		protected override void LogEntry(VLogEntry entry)
		{
			string text = Formatter.FormatEntry(entry);
			if (_debug) System.Diagnostics.Debug.WriteLine(text);
			if (_console) Console.WriteLine(text);
			lock (_lock)
			{
				if (StreamWriter != null) StreamWriter.WriteLine(text);
			}
		}
	}
}
