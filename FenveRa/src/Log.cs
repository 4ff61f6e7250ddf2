/*
 * Gives code in the FenveRa namespace its logging calls and settings without a reference to
 * FenveRa.Extensions. Each method and property passes its arguments through unchanged and returns
 * whatever FenveRa.Extensions.Log returns.
 */
namespace FenveRa
{
    /// <summary>
    /// Static facade that forwards every call to FenveRa.Extensions.Log, which holds all the
    /// state.
    /// </summary>
    public class Log
    {
        /// <summary>
        /// The getter and setter are not symmetric. The getter wraps the stored name in brackets
        /// and adds a trailing space, while the setter stores the raw value. Setting "X" and then
        /// reading gives "[X] ", so writing a read value back would nest the brackets.
        /// </summary>
        internal static string AddinName
        {
            get
            {
                return "[" + FenveRa.Extensions.Log.AddinName + "] ";
            }
            set
            {
                FenveRa.Extensions.Log.AddinName = value;
            }
        }

        /// <summary>
        /// Both strings go through unchanged; how the short message and the detail text are
        /// combined is decided in FenveRa.Extensions.Log.
        /// </summary>
        public static void AddException(string mes, string detailedInfo)
        {
            FenveRa.Extensions.Log.AddException(mes, detailedInfo);
        }


        public static void AddSystemInfo(string info)
        {
            FenveRa.Extensions.Log.AddSystemInfo(info);
        }

        public static void AddMessage(string mes)
        {
            FenveRa.Extensions.Log.AddMessage(mes);
        }

        public static void AddWarning(string mes)
        {
            FenveRa.Extensions.Log.AddWarning(mes);
        }

        public static void AddIndent()
        {
            FenveRa.Extensions.Log.AddIndent();
        }

        public static void RemoveIndent()
        {
            FenveRa.Extensions.Log.RemoveIndent();
        }

        /// <summary>
        /// The count is not checked here; zero or negative values reach FenveRa.Extensions.Log as
        /// given.
        /// </summary>
        public static void SetCountLastMessages(int count)
        {
            FenveRa.Extensions.Log.SetCountLastMessages(count);
        }

        public static string GetMessages()
        {
            return FenveRa.Extensions.Log.GetMessages();
        }

        public static void ShowMessages(string caption)
        {
            FenveRa.Extensions.Log.ShowMessages(caption);
        }

        public static void ClearMessages()
        {
            FenveRa.Extensions.Log.ClearMessages();
        }

        /// <summary>
        /// The file name is passed as given, with no path or existence check in this class.
        /// </summary>
        public static void Save(string fileName)
        {
            FenveRa.Extensions.Log.Save(fileName);
        }

        public static bool SaveLogToFilebyDefaultAfterAddingEachMessage
        {
            get
            {
                return FenveRa.Extensions.Log.SaveLogToFilebyDefaultAfterAddingEachMessage;
            }
            set
            {
                FenveRa.Extensions.Log.SaveLogToFilebyDefaultAfterAddingEachMessage = value;
            }
        }

        public static bool SaveLogToFilebyDefaultWhenManagerIsDisposed
        {
            get
            {
                return FenveRa.Extensions.Log.SaveLogToFilebyDefaultWhenManagerIsDisposed;
            }
            set
            {
                FenveRa.Extensions.Log.SaveLogToFilebyDefaultWhenManagerIsDisposed = value;
            }
        }

        public static string LogFileByDefault
        {
            get
            {
                return FenveRa.Extensions.Log.LogFileByDefault;
            }
            set
            {
                FenveRa.Extensions.Log.LogFileByDefault = value;
            }
        }
    }
}
