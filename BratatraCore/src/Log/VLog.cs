using System;

namespace Bratatra.Core.Log
{
	/// <summary>
	/// Entry point of the VLog system: each call builds a VLogEntry and raises LogEntryLogged, to
	/// which the listeners subscribe. With no subscriber nothing is built.
	/// </summary>
	public static class VLog
	{
		public static event EventHandler<VLogEntry> LogEntryLogged;

		public static void Debug(Type type, string format, params object[] args)
		{
			Log(type, VLogLevel.Debug, VLogOpt.None, null, FormatText(format, args));
		}

		public static void Info(Type type, string format, params object[] args)
		{
			Log(type, VLogLevel.Info, VLogOpt.None, null, FormatText(format, args));
		}

		public static void Error(Type type, string format, params object[] args)
		{
			Log(type, VLogLevel.Error, VLogOpt.None, null, FormatText(format, args));
		}

		public static void Error(Type type, Exception exc, string format, params object[] args)
		{
			Log(type, VLogLevel.Error, VLogOpt.None, exc, FormatText(format, args));
		}

		public static void Log(Type type, VLogLevel level, VLogOpt opts, Exception exc, string text)
		{
			var handler = LogEntryLogged;
			if (handler == null) return;
			handler(null, new VLogEntry(type, level, opts, text, exc));
		}

		/// <summary>
		/// Without arguments the text is taken as is, so braces in it need no doubling.
		/// </summary>
		private static string FormatText(string format, object[] args)
		{
			return (args == null || args.Length == 0) ? format : string.Format(format, args);
		}
	}
}
