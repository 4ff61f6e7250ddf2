using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
    /// <summary>
    /// The shared log: keeps the last messages in memory, indented by AddIndent/RemoveIndent, and
    /// can append each one to LogFileByDefault.
    /// </summary>
    internal static class Log
    {
        private static readonly object lockObject = new object();
        private static readonly Queue<string> messages = new Queue<string>();
        private static int countLastMessages = 1000;
        private static int indent;

        public static string AddinName = string.Empty;
        public static string LogFileByDefault = string.Empty;
        public static bool SaveLogToFilebyDefaultAfterAddingEachMessage;
        public static bool SaveLogToFilebyDefaultWhenManagerIsDisposed;

        public static void AddMessage(string mes)
        {
            Add("Message", mes);
        }

        public static void AddWarning(string mes)
        {
            Add("Warning", mes);
        }

        public static void AddSystemInfo(string info)
        {
            Add("SystemInfo", info);
        }

        public static void AddException(string mes, string detailedInfo)
        {
            Add("Exception", mes + Environment.NewLine + detailedInfo);
        }

        public static void AddIndent()
        {
            lock (lockObject)
                indent++;
        }

        public static void RemoveIndent()
        {
            lock (lockObject)
                if (indent > 0)
                    indent--;
        }

        public static void SetCountLastMessages(int count)
        {
            lock (lockObject)
            {
                countLastMessages = count;
                Trim();
            }
        }

        public static string GetMessages()
        {
            lock (lockObject)
                return string.Join(Environment.NewLine, messages.ToArray());
        }

        public static void ShowMessages(string caption)
        {
            MessageBox.Show(GetMessages(), caption);
        }

        public static void ClearMessages()
        {
            lock (lockObject)
                messages.Clear();
        }

        public static void Save(string fileName)
        {
            File.WriteAllText(fileName, GetMessages() + Environment.NewLine, Encoding.UTF8);
        }

        private static void Add(string kind, string text)
        {
            string line;
            lock (lockObject)
            {
                line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}{4}", DateTime.Now,
                    Thread.CurrentThread.ManagedThreadId, kind, new string(' ', indent * 2), text);
                messages.Enqueue(line);
                Trim();
            }
            if (SaveLogToFilebyDefaultAfterAddingEachMessage && !string.IsNullOrEmpty(LogFileByDefault))
            {
                try
                {
                    File.AppendAllText(LogFileByDefault, line + Environment.NewLine, Encoding.UTF8);
                }
                catch (IOException)
                {
                }
            }
        }

        private static void Trim()
        {
            while (messages.Count > Math.Max(countLastMessages, 0))
                messages.Dequeue();
        }
    }

    /// <summary>
    /// Logs the start of a named event and indents until Dispose logs its end.
    /// </summary>
    internal class LogEvent : IDisposable
    {
        private string name;

        public LogEvent(string name)
        {
            this.name = name;
            Log.AddMessage("Event " + name + " begin");
            Log.AddIndent();
        }

        public void Dispose()
        {
            if (name != null)
            {
                Log.RemoveIndent();
                Log.AddMessage("Event " + name + " end");
                name = null;
            }
        }
    }

    /// <summary>
    /// Logs a name and indents until Dispose; with logEnd the end is logged too.
    /// </summary>
    internal class LogIndent : IDisposable
    {
        private string name;
        private bool logEnd;

        public LogIndent(string name)
            : this(name, false)
        {
        }

        public LogIndent(string name, bool logEnd)
        {
            this.name = name;
            this.logEnd = logEnd;
            Log.AddMessage(name);
            Log.AddIndent();
        }

        public void Dispose()
        {
            if (name != null)
            {
                Log.RemoveIndent();
                if (logEnd)
                    Log.AddMessage(name + " end");
                name = null;
            }
        }
    }
}
