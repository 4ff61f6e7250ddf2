/*
 * Fixed set of subsystem categories that log entries can be grouped under.
 */
namespace Bratatra.Framework.Core.Log.Interface
{
  internal enum LogCategoryType
  {
    Core,
    Log,
    Notify,
    Settings,
    Application,
    Email,
    FileTransfer,
    WCF,
    XML,
    Web,
  }
}
