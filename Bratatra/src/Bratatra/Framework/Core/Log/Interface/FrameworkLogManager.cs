/*
 * Implements a single shared logger that formats each message and writes it to the console, a
 * lazily opened log file and an optional online-log delegate, as the LogManagerOptions flags
 * allow. The PostLog overloads build a "severity - category - message" line, add any exception,
 * and pass it to Log. When the VLog system is enabled, they instead forward the message to VLog
 * with a mapped level. The static file writer is created on the first file write while _lock is
 * held, and is closed by Close, Dispose or GetLogTail. After that, the next file write creates a
 * new one through InitLogFile.
 */
namespace Bratatra.Framework.Core.Log.Interface
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System.Text;
	using System.Threading;

	using QuadaNia.Core;

	/// <summary>
	/// Logging helper class. Manages logging to console,
	/// file, and online log.
	/// </summary>
	internal sealed class FrameworkLogManager
		: ILogInterface, IDisposable
	{

		#region [ * Member Variables * ]

		#region Member: __this
		/// <summary>
		/// Lazy builds the instance once, on first access to This. Its default mode is thread-safe,
		/// and the constructor is private, so this is the only instance.
		/// </summary>
		private static readonly Lazy<FrameworkLogManager> __this = new Lazy<FrameworkLogManager>(() => new FrameworkLogManager());
		#endregion

		#region Member: _lock
		/// <summary>
		/// Serializes creation, writing and closing of the static _streamWriter.
		/// </summary>
		private readonly Object _lock = new Object();
		#endregion

		#region Member: _streamWriter
		// Streamwriter for log
		static StreamWriter _streamWriter;
		#endregion

		#region Member: OnlineLogDelegate
		// Delegate used to send logs to the online log
		public LogManager.OnlineLog OnlineLogDelegate;
		#endregion

		#region Member: LogFileName
		/// <summary>
		/// Gets the name of current log file
		/// </summary>
		public static string LogFileName { get; private set; }
		#endregion

		#endregion

		#region [ * Properties * ]

		#region Property: This
		/// <summary>
		/// Only instance of this class
		/// </summary>
		public static FrameworkLogManager This
		{
			get { return __this.Value; }
		}
		#endregion

		#region Property: ApplicationVersion
		public System.Version ApplicationVersion { get; private set; }
		#endregion

		#endregion

		#region [ Ctor ]

		private FrameworkLogManager()
		{ }

		#endregion

		#region [ Methods ]

		#region Method: Log
		// Writes to the log file, console, or online log.
		public void Log(string msg, params object[] args)
		{
			// Format the message.
			if (args != null && args.Length > 0)
			{

				// Be sure to escape any braces in our given line
				for (int i = 0; i < args.Length; i++)
				{
					// The caller's array is changed in place. Each non-null argument whose string
					// form is non-empty is replaced by that string with its braces doubled, so
					// "{a}" becomes "{{a}}".
					if (args[i] != null)
					{
						String s = args[i].ToString();
						if (!String.IsNullOrEmpty(s))
						{
							if (s.Contains("{"))
								s = s.Replace("{", "{{");
							if (s.Contains("}"))
								s = s.Replace("}", "}}");
							args[i] = s;
						}
					}
				}

				// Formatting runs only when arguments are given, so a message without arguments is
				// used verbatim, even if it contains braces.
				msg = string.Format(msg, args);
			}

			string entryText = msg;

			// Extract filename and line number using a stack strace and appending
			// to the log entry
			string formatHeader = "";

			if (LogManagerOptions.LogSourceLocation)
			{
				StackTrace trace = new StackTrace(1, true);
				for (int x = 0; x < trace.FrameCount; x++)
				{
					StackFrame frame = trace.GetFrame(x);
					MethodBase meth = frame.GetMethod();

					if (meth.Name.EndsWith("Log"))
						continue;

					if (string.IsNullOrEmpty(frame.GetFileName()) ||
						!frame.GetFileName().EndsWith("Logger.cs"))
					{
						formatHeader = String.Format("\n{0} ({1}): ", frame.GetFileName(), frame.GetFileLineNumber());
						break;
					}
				}
			}

			// format the text ...
			string formattedText =
				string.Format("{3}[{0} - {1:00}] {2}",
					DateTime.Now.ToString(LogManagerOptions.LogDateTimeFormat),
					Thread.CurrentThread.ManagedThreadId,
					entryText,
					formatHeader);


			// The timestamp uses the configured format. The thread id is padded to two digits, so
			// thread 7 prints as "07". Any source header comes first.
			if (LogManagerOptions.LogToConsole)
				Console.WriteLine(formattedText);

			if (LogManagerOptions.LogToFile)
			{
				lock (_lock)
				{
					// The writer is created lazily inside the lock, so concurrent first writes
					// create only one writer.
					if (_streamWriter == null)
						InitLogFile();

					_streamWriter.WriteLine(formattedText);
				}
			}
			// The delegate runs outside the lock and receives the same fully formatted line.
			if (OnlineLogDelegate != null)
				OnlineLogDelegate(formattedText);
		}
		#endregion

		#region Method: InitializeLog
		/// <summary>
		/// Only stores the version. It does not open or configure any output.
		/// </summary>
		public void InitializeLog(System.Version pVersion)
		{
			this.ApplicationVersion = pVersion;
		}
		#endregion

		#region Method: InitLogFile
		// Creates the logfile
		void InitLogFile()
		{
			// Called from Log while _lock is held. LogFileName is updated only when a new writer
			// is created.
			if (_streamWriter == null)
			{
				_streamWriter = LogManagerOptions.CreateLogFile();
				LogFileName = LogManagerOptions.LogFileName;
			}
		}
		#endregion

		#region Method: Close
		public void Close()
		{
			Dispose();
		}
		#endregion

		#region Method: Dispose
		public void Dispose()
		{
			lock (_lock)
			{
				if (_streamWriter != null)
				{
					try
					{
						// Flush and close
						_streamWriter.Close();
					}
					finally
					{
						// The finally block clears the writer even if Close throws. This lets a
						// later Log call create a fresh writer instead of reusing a broken one.
						_streamWriter = null;
					}
				}
			}
		}
		#endregion

		#region Method: PostLog

		#region Overload: (object pSource, LogCategoryType pCategory, LogSeverityType pSeverity, string pMessage)
		public void PostLog(Object pSource, LogCategoryType pCategory, LogSeverityType pSeverity, string pMessage)
			{ this.PostLog(pSource, pCategory.ToString(), pSeverity, pMessage, null); }
		#endregion

		#region Overload: (object pSource, LogCategoryType pCategory, LogSeverityType pSeverity, string pMessage, Exception pException)
		public void PostLog(Object pSource, LogCategoryType pCategory, LogSeverityType pSeverity, string pMessage, Exception pException)
			{ this.PostLog(pSource, pCategory.ToString(), pSeverity, pMessage, pException); }
		#endregion

		#region Overload: (object pSource, String pCategory, LogSeverityType pLogSeverity, string pMessage, Exception pException)
		public void PostLog(object pSource, String pCategory, LogSeverityType pLogSeverity, string pMessage, Exception pException)
		{
			// On this path, pSource and pCategory are not used. The source type passed to VLog is
			// always LegacyLog.
			if (LogManagerOptions.UseVLogSystem)
			{
				Bratatra.Core.Log.VLog.Log(typeof(Bratatra.Core.Log.LegacyLog), ToVLogLevel(pLogSeverity), Bratatra.Core.Log.VLogOpt.None, pException, pMessage);
				return;
			}

			// For example, Warning, category "Net" and message "x" give "Warning - Net - x". An
			// exception is then appended after " : " using its string form.
			var logLine = GetBaseLogMessageBuilder(pSource, pCategory, pLogSeverity.ToString(), pMessage);

			if (pException != null)
			{
				logLine.Append(" : ");
				logLine.Append(pException);
			}
			this.Log(logLine.ToString());
		}
		#endregion

		#region Overload: (object pSource, String pCategory, LogSeverityType pLogSeverity, string pMessage)
		public void PostLog(object pSource, String pCategory, LogSeverityType pLogSeverity, string pMessage)
			{ this.PostLog(pSource, pCategory, pLogSeverity, pMessage, null); }
		#endregion

		#endregion

		#region Method: GetBaseLogMessageBuilder
		/// <summary>
		/// pSource is accepted but does not appear in the text. An empty or null category adds no
		/// segment.
		/// </summary>
		private StringBuilder GetBaseLogMessageBuilder(object pSource, String pCategory, String pLogSeverity, string pMessage)
		{
			StringBuilder logLine = new StringBuilder();
			// Create the preamble for logging
			logLine.AppendFormat("{0} - ", pLogSeverity);

			// Apply the category name, if applicable
			if (!String.IsNullOrEmpty(pCategory))
				logLine.AppendFormat("{0} - ", pCategory);

			// Append the message
			logLine.Append(pMessage);
			return logLine;
		}
		#endregion

		#region Method: GetLogTail
		// Closes the log file and returns at most the last "pMaxTailSize" characters of it.
		public string GetLogTail(long pMaxTailSize)
		{
			// Returns null when no writer is open.
			string tail = null;

			lock (_lock)
			{
				if (_streamWriter != null)
				{
					// Close takes _lock again, which works because C# locks are reentrant. The
					// file is closed before it is read, and the next file write opens a new
					// writer.
					Close();

					tail = FileUtil.ReadTail(LogFileName, pMaxTailSize);
				}
			}

			return tail;
		}
		#endregion

		#region Method: ToVLogLevel
		/// <summary>
		/// Severity values not listed in the switch map to Info.
		/// </summary>
		public static Bratatra.Core.Log.VLogLevel ToVLogLevel(LogSeverityType type)
		{
			switch (type)
			{
				case LogSeverityType.Null: return Bratatra.Core.Log.VLogLevel.Debug;
				case LogSeverityType.FatalError: return Bratatra.Core.Log.VLogLevel.Error;
				case LogSeverityType.Error: return Bratatra.Core.Log.VLogLevel.Error;
				case LogSeverityType.Warning: return Bratatra.Core.Log.VLogLevel.Warning;
				case LogSeverityType.Info: return Bratatra.Core.Log.VLogLevel.Info;
				case LogSeverityType.DebugInfo: return Bratatra.Core.Log.VLogLevel.Debug;
				case LogSeverityType.Performance: return Bratatra.Core.Log.VLogLevel.Debug;
				case LogSeverityType.Exception: return Bratatra.Core.Log.VLogLevel.Debug;
				default: return Bratatra.Core.Log.VLogLevel.Info;
			}
		}
		#endregion

		#endregion
	}

}
