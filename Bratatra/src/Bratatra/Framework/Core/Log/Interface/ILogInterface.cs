/*
 * Contract for a logging sink: it posts messages with source, category and severity (optionally
 * with an exception), formats ad-hoc messages and returns the log's tail.
 */
using System;

namespace Bratatra.Framework.Core.Log.Interface {
  public interface ILogInterface {

    void PostLog(object pSource, string pCategory, LogSeverityType pLogSeverity, string pMessage);

    void PostLog(object pSource, string pCategory, LogSeverityType pLogSeverity, string pMessage, Exception pException);

    void Log(string msg, params object[] args);

    string GetLogTail(long pMaxTailSize);

  }
}
