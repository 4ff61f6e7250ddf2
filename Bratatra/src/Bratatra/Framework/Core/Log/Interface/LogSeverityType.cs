/*
 * Severity levels for log entries; Null is the first member, so it is the default value.
 */
using System;

namespace Bratatra.Framework.Core.Log.Interface
{
  public enum LogSeverityType
  {
    Null,
    FatalError,
    Error,
    Warning,
    Info,
    DebugInfo,
    Performance,
    Exception,
    Major,
    /// <summary>
    /// Aliases share the underlying values of DebugInfo and Info, so they compare equal to them.
    /// </summary>
    Debug = DebugInfo,
    Information = Info
  }
}
