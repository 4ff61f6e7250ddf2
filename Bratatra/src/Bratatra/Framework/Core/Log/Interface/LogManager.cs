/*
 * Static front end that forwards every logging call to the single log instance exposed by
 * FrameworkLogManager.This. The Log overloads format the message with string.Format and then post
 * it with null source and category. The stack-trace variant writes a header entry and then one
 * entry per exception in the InnerException chain. Callers can also register a delegate on that
 * same instance to receive messages as they are posted.
 */
using System;

namespace Bratatra.Framework.Core.Log.Interface
{
  public static class LogManager
  {
    /// <summary>
    /// Callback signature for receiving each log message as it is produced; it is registered
    /// through SetOnlineLogDelegate.
    /// </summary>
    public delegate void OnlineLog(string pMessage);

    public static ILogInterface This
    {
      get { return FrameworkLogManager.This; }
    }
    /// <summary>
    /// Braces in msg are format placeholders, so a literal brace without matching args makes
    /// string.Format throw FormatException.
    /// </summary>
    public static void Log(string msg, params object[] args)
    {
      string strMessage = string.Format(msg, args);
      This.PostLog(null, null, LogSeverityType.Null, strMessage);
    }
    public static void Log(LogSeverityType severity, string msg, params object[] args)
    {
      string strMessage = string.Format(msg, args);
      This.PostLog(null, null, severity, strMessage);
    }
    /// <summary>
    /// Hands the exception object to the sink but keeps severity Null, unlike the printer overload
    /// below.
    /// </summary>
    public static void Log(Exception exc, string msg, params object[] args)
    {
      string strMessage = string.Format(msg, args);
      This.PostLog(null, null, LogSeverityType.Null, strMessage, exc);
    }
    /// <summary>
    /// Posts the formatted header first, then walks the chain outward-in; for A wrapping B, it
    /// posts "Main  ---&gt; (A) - …" then "Inner ---&gt; (B) - …", each as a separate
    /// Exception-severity entry with no exception object attached.
    /// </summary>
    public static void Log(Exception exc, Func<Exception, string> exceptionPrinter, string msg, params object[] args)
    {
      string strMessage = string.Format(msg, args);

      This.PostLog(null, null, LogSeverityType.Exception, strMessage, null);

      for (Exception innerException = exc; innerException != null; innerException = innerException.InnerException) {

        // Reference identity marks the outermost exception, which is the only one labelled Main.
        if (object.ReferenceEquals(innerException, exc)) {
          strMessage = string.Format("Main  ---> ({0}) - {1}",
            innerException.GetType().Name,
            exceptionPrinter(innerException));
        } else {
          strMessage = string.Format("Inner ---> ({0}) - {1}",
            innerException.GetType().Name,
            exceptionPrinter(innerException));
        }

        This.PostLog(null, null, LogSeverityType.Exception, strMessage, null);
      }
    }
    public static void LogWithStackTrace(Exception exc, string msg, params object[] args)
    {
      Log(exc, PrintExceptionWithStackTrace, msg, args);
    }
    private static string PrintException(Exception ex)
    {
      return ex.Message;
    }
    private static string PrintExceptionWithStackTrace(Exception ex)
    {
      // The message and stack trace go on separate lines so each chain entry shows both.
      return PrintException(ex) + Environment.NewLine + ex.StackTrace;
    }
    public static void PostLog(object pSource, string pCategory, LogSeverityType pLogSeverity, string pMessage)
    {
      This.PostLog(pSource, pCategory, pLogSeverity, pMessage);
    }

    public static void PostLog(object pSource, string pCategory, LogSeverityType pLogSeverity, string pMessage, Exception pException)
    {
      This.PostLog(pSource, pCategory, pLogSeverity, pMessage, pException);
    }

    public static string GetLogTail(long pMaxTailSize)
    {
      return This.GetLogTail(pMaxTailSize);
    }
    /// <summary>
    /// Replaces any previously set delegate instead of adding to it.
    /// </summary>
    public static void SetOnlineLogDelegate(OnlineLog pOnlineLogDelegate)
    {
      FrameworkLogManager.This.OnlineLogDelegate = pOnlineLogDelegate;
    }
  }
}
