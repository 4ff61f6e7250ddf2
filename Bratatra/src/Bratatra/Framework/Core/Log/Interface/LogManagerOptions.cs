/*
 * Global, mutable settings that control where and how log output goes. CreateLogFile uses them to
 * open the log file for appending, creating the folder if needed and restarting the file once it
 * has grown past the size limit.
 */
using System;
using System.IO;

namespace Bratatra.Framework.Core.Log.Interface
{
  public static class LogManagerOptions
  {
    /// <summary>
    /// These flags are plain static fields, so a change applies to every later read.
    /// </summary>
    public static bool LogSourceLocation = true;
    public static bool LogToDebug = true;
    public static bool LogToConsole = false;
    public static bool LogCallStack = true;
    public static bool UseVLogSystem = false;

    public static readonly string LogDateTimeDefaultFormat = "yyyy-MM-dd H:mm:ss.fff";

    public static string LogDateTimeFormat = LogDateTimeDefaultFormat;

    /// <summary>
    /// 512 * 1024 = 524,288 bytes; a log file bigger than this is deleted before it is reopened.
    /// </summary>
    private const long DeleteLogSizeThreshold = 512 * 1024;

    public static bool LogToFile = true;
    public static string LogFileName = "log.txt";
    public static string LogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

    public static String LogFile {
      get { return Path.Combine(LogFilePath, LogFileName); }
    }

    /// <summary>
    /// Returns null when LogToFile is false, so callers must handle a missing writer.
    /// </summary>
    public static StreamWriter CreateLogFile()
    {
      if (LogToFile) {
        StreamWriter logFileStream = null;

        try {
          if (!Directory.Exists(LogFilePath)) {
            Directory.CreateDirectory(LogFilePath);
          }

          // Stores the combined full path back into LogFileName, so later reads of LogFileName
          // give the full path rather than the bare name.
          LogFileName = LogFile;

          if (File.Exists(LogFileName)) {
            FileInfo fileInfo = new FileInfo(LogFileName);
            // For example, a 600,000-byte file exceeds 524,288 and is removed, so appending starts
            // a fresh file.
            if (fileInfo.Length > DeleteLogSizeThreshold) {
              File.Delete(LogFileName);
            }
          }

        } catch (Exception) { }

        logFileStream = File.AppendText(LogFileName);
        // Flushes after every write so entries reach disk without an explicit Flush or Close.
        logFileStream.AutoFlush = true;
        return logFileStream;
      }
      return null;
    }
  }
}
