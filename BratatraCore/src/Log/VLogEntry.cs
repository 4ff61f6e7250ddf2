/*
 * Captures one log record as event data: source type, level, text, exception, time and calling
 * thread. When the entry's options or the static session options ask for it, it also records the
 * first caller outside the logging code and the call stack from there. The constructor does all
 * capture at once, so an entry must be built on the logging thread and inside the logging call.
 * Unset fields read back as empty strings, as zero or as NullVLogType.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Bratatra.Core.Log
{
	public class VLogEntry : EventArgs
	{
		#region Private Data

		/// <summary>
		/// Shared by all entries on all threads and OR-ed into each new entry's options, so a
		/// change affects only entries built afterwards.
		/// </summary>
		private static VLogOpt _sessopts;
		private Type _type;
		private VLogLevel _level;
		private VLogOpt _opts;
		private string _text;
		private DateTime _time = DateTime.Now;
		private int _threadid;
		private string _threadname;
		private string _stack;
		private string _file;
		private int _line;
		private Exception _exc;

		#endregion

		#region Constructor

		public VLogEntry(Type type, VLogLevel level, VLogOpt opts, string text, Exception exc)
		{
			_type = type;
			_level = level;
			_opts = opts | _sessopts;
			_text = text;
			_exc = exc;

			_threadid = Thread.CurrentThread.ManagedThreadId;
			_threadname = Thread.CurrentThread.Name;

			// The stack is walked only when a flag needs it; otherwise file, line and stack stay
			// unset and read as empty and 0.
			if (_opts.HasFlag(VLogOpt.StackTrace) || _opts.HasFlag(VLogOpt.FileLine))
			{
				// A null builder makes GetInvokingStack return at the first caller frame instead
				// of formatting the remaining frames.
				var sb = _opts.HasFlag(VLogOpt.StackTrace) ? new StringBuilder() : null;
				var sf = GetInvokingStack(sb);

				if (sf != null && _opts.HasFlag(VLogOpt.FileLine))
				{
					_file = sf.GetFileName();
					_line = sf.GetFileLineNumber();
				}

				if (sf != null && sb != null)
				{
					_stack = sb.ToString();
				}
			}
		}

		#endregion

		#region Public Properties

		public static VLogOpt SessionOptions { get { return _sessopts; } set { _sessopts = value; } }
		/// <summary>
		/// A null source type reads as NullVLogType, so this property never returns null.
		/// </summary>
		public Type Type { get { return _type != null ? _type : typeof(NullVLogType); } }
		public VLogLevel Level { get { return _level; } }
		public VLogOpt Options { get { return _opts; } }
		public DateTime DateTime { get { return _time; } set { _time = value; } }
		public string Text { get { return _text != null ? _text : string.Empty; } }
		public int ThreadID { get { return _threadid; } }
		public string ThreadName { get { return _threadname != null ? _threadname : string.Empty; } }
		public string Stack { get { return _stack != null ? _stack : string.Empty; } }
		public string File { get { return _file != null ? _file : string.Empty; } }
		public int Line { get { return _line; } }
		public Exception Exception { get { return _exc; } }
		/// <summary>
		/// Empty when no file was captured; otherwise, for example, "Foo.cs (42)".
		/// </summary>
		public string FileLine { get { return FileLineToString(File, Line); } }

		#endregion

		#region Private Methods

		[ExcludeFromCodeCoverage]
		private bool IsLoggingStackFrame(StackFrame sf)
		{
			// A frame counts as logging code if its method's type is in this namespace or is one
			// of two types named by full name.
			if (sf == null) return false;

			var method = sf.GetMethod();
			if (string.Compare(method.DeclaringType.Namespace, typeof(VLogEntry).Namespace) == 0) return true;
			if (string.Compare(method.DeclaringType.FullName, "Bratatra.Framework.Core.Log.Interface.FrameworkLogManager") == 0) return true;
			if (string.Compare(method.DeclaringType.FullName, "Vallenex.Core.TimeLogger") == 0) return true;
			return false;
		}

		[ExcludeFromCodeCoverage]
		private StackFrame GetInvokingStack(StringBuilder sb)
		{
			StackFrame stackret = null;
			// Skips the two innermost frames, which would be this method and the constructor, and
			// requests file and line data.
			var st = new StackTrace(2, true);
			for (int i = 0; i < st.FrameCount; i++)
			{
				var sf = st.GetFrame(i);

				//--- Skip all frames of the logging internals
				if (stackret == null && IsLoggingStackFrame(sf)) continue;

				// Logging frames are skipped only until the first caller is found; after that
				// every frame, logging or not, goes into the stack text.
				if (stackret == null) stackret = sf;
				if (sb == null) return stackret;

				if (sb.Length > 0) sb.Append(Environment.NewLine);
				var method = sf.GetMethod();
				var file = sf.GetFileName();
				var line = sf.GetFileLineNumber();
				// Each stack line is the reflected type name and method signature, followed by
				// file and line when they are known.
				var methodname = string.Format("{0}.{1} {2}", method.ReflectedType.FullName, method, FileLineToString(file, line));
				sb.Append(methodname);
			}
			// Null when every frame belongs to logging code; the constructor then records no file,
			// line or stack.
			return stackret;
		}

		[ExcludeFromCodeCoverage]
		private static string FileLineToString(string file, int line)
		{
			return string.IsNullOrEmpty(file) ? string.Empty : string.Format("{0} ({1})", file, line);
		}

		#endregion
	}

	abstract public class VLogType
	{
	}

	#region Log Type Extended Classes

	public class NullVLogType : VLogType { }

	public class ApplicationLog : VLogType { }

	public class AssemblyLog : VLogType { }

	public class LegacyLog : VLogType { }

	/// <summary>
	/// Unhandled exception category.
	/// </summary>
	public class UnhandledException : VLogType { }

	#endregion
}
