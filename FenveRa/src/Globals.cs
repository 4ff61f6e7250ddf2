/*
 * Static helpers and shared values for an Office add-in. They open per-user registry keys, find
 * the window class name of the library's own native windows, and write and remove a template HTML
 * file. They also turn Outlook item numbers into flag enums and display names, and test strings
 * under a fixed culture. The only changing state is the lazily filled windowClassName cache and
 * the shared OBDELIXCultureInfo used by the comparison helpers. The HTML helpers work as a chain:
 * HTMLFullFileName gives the path, SaveHTMLFile fills it through WriteStringsToFile, and
 * DeleteHTMLFile or DeleteHTMLRootDir remove it. Most helpers do not throw; they return null, 0 or
 * nothing, or pass the error to ExceptionManager or the trace output.
 */
using System;
using Microsoft.Win32;
using FenveRa.Extensions;
using System.IO;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;


namespace FenveRa
{
    internal class Globals
    {
        #region Constants

        /// <summary>
        /// Composite format string with one {0} placeholder. Once filled it splits on backslashes
        /// into six parts, so it meets GetRegistryKey's need for more than two segments below
        /// HKEY_CURRENT_USER.
        /// </summary>
        public const string obdelixVSTORegKey = @"Software\Microsoft\Office\Common\VSTOUserData\{0}";

        internal const int IsOBDELIXWinProc = 146;
        internal const int SkipMessage = -10;
        internal const int obdelixECode = 31100;
        internal const int obdelixECodeFormNotSupport = 31120;
        internal const string OBDELIXOlReceiverWindowCaption = "OBDELIXOlReceiverWindowCaption";
        internal const string OBDELIXXlReceiverWindowCaption = "OBDELIXXlReceiverWindowCaption";
        internal const string OBDELIXWdReceiverWindowCaption = "OBDELIXWdReceiverWindowCaption";
        internal const string OBDELIXPpReceiverWindowCaption = "OBDELIXPpReceiverWindowCaption";

        #endregion

        public static string ProductName = "Add-in Express Extensions for Outlook";
        public static string ADXXLForm = "ADXXLForm";
        public static string ADXWDForm = "ADXWDForm";
        public static string ADXPPForm = "ADXPPForm";
        public static string WebView = "WebView";
        public static string FoldersForExcludingFromUseWebViewPaneLayout = "FoldersForExcludingFromUseWebViewPaneLayout";
        public static string PublicFolders = "PublicFolders";
        public static string PublicFoldersAllPublicFolders = "PublicFoldersAllPublicFolders";
        public static string FolderSyncIssues = "FolderSyncIssues";
        public static string EMPTY = "EMPTY";
        public static Guid extID = new Guid("441D6D15-71C6-43f7-89AF-B56EA1516DAE");
        public static string DisconnectFlag = "disconnect";
        public static string WebViewLoadFlag = "load";
        public static string RedirectFlag = "redirect";
        public static int WR_OBDELIXResponseTo_DeletedProcInHooksChainMessage = 1;

        internal static string InspectorCaptionGuid = "ADE6F0D5-0005-406d-B0BF-F9879F100001";
        
        internal static string SubPaneContainerExplorerCaption =
            "ADE6F0D5-0005-406d-B0BF-F9879F200001";
        internal static string SubPaneContainerInspectorCaption =
            "ADE6F0D5-0005-406d-B0BF-F9879F300001";
        internal static string SubPaneContainerReadingPaneCaption =
            "ADE6F0D5-0005-406d-B0BF-F9879F400001";

        /// <summary>
        /// Not defined value for messages id.
        /// </summary>
        public static int msgNotDefined = 0;
        /// <summary>
        /// Starts as msgNotDefined (0), the marker the summary above gives for a message id that
        /// has no value yet.
        /// </summary>
        internal static int msgWinProcIsOBDELIXWinProc = Globals.msgNotDefined;

        /// <summary>
        /// Returns the root form name when root is true and the other fixed name otherwise; there
        /// is no third result.
        /// </summary>
        public static string ADXOLForm(bool root)
        {
            if (root) return "OBDELIXForm";
            return "ADXXOL";
        }

        /// <summary>
        /// Cache for WindowClassName; the empty string means the class name has not been looked up
        /// yet.
        /// </summary>
        private static string windowClassName = string.Empty;
        public static string WordWindowClassName = "OpusApp";
        public static string PowerPointWindowClassName = "PP11FrameClass";
        /// <summary>
        /// Shared by CompareOBDELIXStrings and IndexOfOBDELIXString, so both compare under the
        /// invariant culture, and reassigning this field changes both at once.
        /// </summary>
        public static CultureInfo OBDELIXCultureInfo = CultureInfo.InvariantCulture;
        
        internal static string ProductVersionAndPackage()
        {
            string s = string.Empty;

            s = "VSTO Professional";

            // GetCallingAssembly reports the assembly whose code called this method, so the
            // returned text depends on the caller and not on this library.
            return s + ": " + System.Reflection.Assembly.GetCallingAssembly().FullName;
        }

		/// <summary>
		/// Returns the integer before the first '.', or before the current culture's decimal
		/// separator if there is no '.', and 0 when that fails. Example: "16.0" gives 16. "12" has
		/// no separator, so the index stays -1, Substring throws and the catch leaves 0. Null also
		/// gives 0.
		/// </summary>
		internal static int GetMajorHostVersion(string hostVersion)
		{
			int res = 0;
			try 
			{
				int i = hostVersion.IndexOf('.');
				if (i < 0)
				{
					// Fallback so that "14,0" still parses to 14 under a culture whose decimal
					// separator is a comma.
					i = hostVersion.IndexOf(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
				}
				// The text before the separator must be digits within Int32 range; a prefix such
				// as "v16" or an empty one (".5") makes Convert throw, and the result stays 0.
				res = Convert.ToInt32(hostVersion.Substring(0, i));
			}
			catch
			{}
			return res;
		}	

        /// <summary>
        /// Walks a backslash-separated path below HKEY_CURRENT_USER and opens each segment
        /// writable, creating it if missing. Paths with fewer than three segments return null, as
        /// does any exception. On success the caller gets the deepest key still open and must close
        /// it.
        /// </summary>
        internal static RegistryKey GetRegistryKey(string RegistryKey)
        {
            try
            {
                string[] s = RegistryKey.Split('\\');
                // Example: "Software\Vendor" has two segments and returns null at once, while
                // "Software\Vendor\App" walks three levels.
                if (s.Length > 2)
                {
                    RegistryKey res = Registry.CurrentUser;
                    for (int i = 0; i < s.Length; i++)
                    {
                        if (res != null)
                        {
                            RegistryKey parentKey = res;
                            // Each level is first opened for writing. Only when it does not exist
                            // is it created, and the created key is also returned open for
                            // writing.
                            res = parentKey.OpenSubKey(s[i], true);
                            if (res == null) res = parentKey.CreateSubKey(s[i]);
                            // Each parent is closed as soon as its child has been obtained, so
                            // only the final key stays open when the loop ends.
                            if (parentKey != null) parentKey.Close();
                        }
                        else return null;
                    }

                    return res;
                }
                else
                    return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Resets the structure to its "unset" values. Handles become IntPtr.Zero; Layout,
        /// ItemType, ContainerType and HostVersion become -1; Offset and Splitter become 0; the
        /// caption is emptied. Only the splitter button is enabled, and the border is fixed single.
        /// The ref parameter makes these writes land on the caller's own variable.
        /// </summary>
        internal static void NewAppWindowProperty(ref AppWindowProperty appWindowProperty)
        {
            appWindowProperty.Offset = 0;
            appWindowProperty.EmulateWindowHandle = IntPtr.Zero;
            appWindowProperty.WindowHandle = IntPtr.Zero;

            appWindowProperty.Layout = -1;
            appWindowProperty.ItemType = -1;
            appWindowProperty.HostHandle = IntPtr.Zero;
            appWindowProperty.ContainerType = -1;
            appWindowProperty.HostVersion = -1;
            appWindowProperty.Splitter = 0;
            appWindowProperty.Caption = string.Empty; ;
            appWindowProperty.ReceiverHandle = IntPtr.Zero; ;
            appWindowProperty.CloseButton = false;
            appWindowProperty.SplitterButton = true;
            appWindowProperty.AlwaysShowHeader = false;

            appWindowProperty.RegionBorder = OBDELIXInternalRegionBorderStyle.FixedSingle;
        }

        internal static string WindowClassName //class name of a native window created by this library
        {
            get
            {
                // On first read, a throwaway window is created only to ask Windows for its class
                // name. The result is cached, so later reads return the stored string without
                // creating any window.
                if (Globals.windowClassName == string.Empty)
                {
                    NativeWindow wnd = new NativeWindow();
                    CreateParams cp = new CreateParams();
                    cp.Parent = WindowsAPI.GetDesktopWindow();
                    // Clearing WS_VISIBLE keeps the probe window from ever appearing on screen.
                    cp.Style &= ~WindowsAPI.WS_VISIBLE;

                    wnd.CreateHandle(cp);

                    // The class name must be read while the handle is still alive, so this has to
                    // stay before DestroyHandle.
                    Globals.windowClassName = WindowsAPI.GetClassName(wnd.Handle);
                    
                    
                    // The probe window is destroyed right away; only its class name is kept.
                    wnd.DestroyHandle();
                    wnd = null;
                }

                return Globals.windowClassName;
            }
        }
        /// <summary>
        /// HTML file template.
        /// </summary>
        internal static string TemplateHTML
        {
            get
            {
                // A new string is built on each read: an empty HTML page whose body has zero
                // margins. SaveHTMLFile writes it as the file's single line.
                string s = "<!DOCTYPE HTML PUBLIC \"-//IETF//DTD HTML//EN\">" +
                    " <html>" +
                    "<head>" +
                    "</head>" +
                    "<body marginwidth=0 marginheight=0 style=\"margin: 0px;\">" +
                    "</body>" +
                    "</html>";
                return s; 
            }
        }

        /// <summary>
        /// write Strings to File
        /// </summary>
        /// <param name="fileName">string FileName</param>
        /// <param name="strings">string[]</param>
        internal static void WriteStringsToFile(string fileName, string[] strings)
        {
            // Writes each string as one line, but only when the file does not exist yet; an
            // existing file is left untouched even if its content differs. The target directory is
            // created first if needed.
            try
            {
                FileStream FileHTML = null;
                StreamWriter swHTML = null;

                // For a bare file name, GetDirectoryName returns an empty string, so
                // Directory.CreateDirectory throws and the outer catch reports the error.
                string path = Path.GetDirectoryName(fileName);
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                if (!File.Exists(fileName))
                {
                    try
                    {
                        FileHTML = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                        swHTML = new StreamWriter(FileHTML);

                        for (int i = 0; i < strings.Length; i++)
                            swHTML.WriteLine(strings[i]);

                        swHTML.Close();
                        FileHTML.Close();
                    }
                    catch (Exception e)
                    {
                        // The inner catch only closes the writer and the stream before rethrowing,
                        // so the file is not left open when the outer catch handles the error.
                        if (swHTML != null) swHTML.Close();
                        if (FileHTML != null) FileHTML.Close();
                        throw e;
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors go to ExceptionManager.ProcessError under the "WriteStringsToFile" label
                // instead of being raised to the caller from here.
                ExceptionManager.ProcessError(exc, null, "WriteStringsToFile");
            }
        }

        /// <summary>
        /// HTML file creator
        /// </summary>
        /// <param name="HTMLFileFullName">string FilePath</param>
        internal static void SaveHTMLFile(string HTMLFileFullName)
        {
            try
            {
                // Because WriteStringsToFile skips existing files, a file already at this path
                // keeps its old content.
                WriteStringsToFile(HTMLFileFullName, new string[] { TemplateHTML });
            }
            catch (Exception exc)
            {
                // Reached only if WriteStringsToFile lets an exception escape; the failure goes to
                // the trace output and is not rethrown.
                System.Diagnostics.Trace.WriteLine("SaveHTMLFile " + HTMLFileFullName + ": " + exc.Message);
            }
        }

        /// <summary>
        /// Delete file
        /// </summary>
        /// <param name="HTMLFileFullName">string FilePath</param>
        internal static void DeleteHTMLFile(string HTMLFileFullName)
        {
            // An empty name returns early. A null name goes on to File.Exists, which reports
            // false, so nothing is deleted in either case. A failing delete, such as on a locked
            // file, is swallowed.
            if (HTMLFileFullName == String.Empty)
                return;
            if (File.Exists(HTMLFileFullName))
            {
                try { System.IO.File.Delete(HTMLFileFullName); }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Delete directory
        /// </summary>
        /// <param name="dir">string Directory</param>
        internal static void DeleteHTMLRootDir(string dir)
        {
            // Deletes the directory with all its files and subdirectories, since the recursive
            // flag is true. A missing directory or a failing delete raises no error. An empty
            // path, as HTMLFileRootDir returns for a null module, also does nothing.
            if (Directory.Exists(dir))
            {
                try { System.IO.Directory.Delete(dir, true); }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Tests whether the flag for one explorer item type is set in items, using the 0–7
        /// numbering of ConvertItemTypeToOlExplorerItemType. Unlike that method, a number outside
        /// 0–7 gives false here instead of an exception. Example: with items = olMailItem |
        /// olTaskItem, item 3 returns true and item 1 returns false.
        /// </summary>
        internal static bool CheckOlExplorerItemTypes(OBDELIXOlExplorerItemTypes items, int item)
        {
            bool res = false;
            switch (item)
            {
                case 0: if ((items & OBDELIXOlExplorerItemTypes.olMailItem) != OBDELIXOlExplorerItemTypes.olMailItem) { return false; } return true;
                case 1: if ((items & OBDELIXOlExplorerItemTypes.olAppointmentItem) != OBDELIXOlExplorerItemTypes.olAppointmentItem) { return false; } return true;
                case 2: if ((items & OBDELIXOlExplorerItemTypes.olContactItem) != OBDELIXOlExplorerItemTypes.olContactItem) { return false; } return true;
                case 3: if ((items & OBDELIXOlExplorerItemTypes.olTaskItem) != OBDELIXOlExplorerItemTypes.olTaskItem) { return false; } return true;
                case 4: if ((items & OBDELIXOlExplorerItemTypes.olJournalItem) != OBDELIXOlExplorerItemTypes.olJournalItem) { return false; } return true;
                case 5: if ((items & OBDELIXOlExplorerItemTypes.olNoteItem) != OBDELIXOlExplorerItemTypes.olNoteItem) { return false; } return true;
                case 6: if ((items & OBDELIXOlExplorerItemTypes.olPostItem) != OBDELIXOlExplorerItemTypes.olPostItem) { return false; } return true;
                case 7: if ((items & OBDELIXOlExplorerItemTypes.olDistributionListItem) != OBDELIXOlExplorerItemTypes.olDistributionListItem) { return false; } return true;
			}
			// Reached only for item numbers outside 0–7, which always return false.
			return res;
		}

        /// <summary>
        /// Convert an Outlook object class number of an item to OBDELIXOlInspectorItemTypes
        /// </summary>
        /// <param name="ItemClass"></param>
        /// <returns>OBDELIXOlInspectorItemTypes</returns>
        internal static OBDELIXOlInspectorItemTypes ConvertItemClassToOlInspectorItemTypes(int ItemClass)
        {
            // Class numbers that are not mapped return olUnknown alone. The tests below use
            // distinct numbers, so at most one matches, and its flag is ORed onto olUnknown; for
            // example, 43 yields olUnknown | olMail.
            OBDELIXOlInspectorItemTypes r = OBDELIXOlInspectorItemTypes.olUnknown;
            if (ItemClass == 4) r = r | OBDELIXOlInspectorItemTypes.olRecipient;
            if (ItemClass == 26) r = r | OBDELIXOlInspectorItemTypes.olAppointment;
            if (ItemClass == 53) r = r | OBDELIXOlInspectorItemTypes.olMeetingRequest;
            if (ItemClass == 54) r = r | OBDELIXOlInspectorItemTypes.olMeetingCancellation;

            if (ItemClass == 55) r = r | OBDELIXOlInspectorItemTypes.olMeetingResponseNegative;
            if (ItemClass == 56) r = r | OBDELIXOlInspectorItemTypes.olMeetingResponsePositive;
            if (ItemClass == 57) r = r | OBDELIXOlInspectorItemTypes.olMeetingResponseTentative;
            if (ItemClass == 40) r = r | OBDELIXOlInspectorItemTypes.olContact;
            
            if (ItemClass == 42) r = r | OBDELIXOlInspectorItemTypes.olJournal;
            if (ItemClass == 43) r = r | OBDELIXOlInspectorItemTypes.olMail;
            if (ItemClass == 45) r = r | OBDELIXOlInspectorItemTypes.olPost;
            if (ItemClass == 48) r = r | OBDELIXOlInspectorItemTypes.olTask;
            
            if (ItemClass == 49) r = r | OBDELIXOlInspectorItemTypes.olTaskRequest;
            if (ItemClass == 50) r = r | OBDELIXOlInspectorItemTypes.olTaskRequestUpdate;
            if (ItemClass == 51) r = r | OBDELIXOlInspectorItemTypes.olTaskRequestAccept;
            if (ItemClass == 52) r = r | OBDELIXOlInspectorItemTypes.olTaskRequestDecline;
            
            if (ItemClass == 69) r = r | OBDELIXOlInspectorItemTypes.olDistributionList;
            if (ItemClass == 46) r = r | OBDELIXOlInspectorItemTypes.olReport;
            if (ItemClass == 104) r = r | OBDELIXOlInspectorItemTypes.olSharing;
            if (ItemClass == 176) r = r | OBDELIXOlInspectorItemTypes.olMobile;
          
            return r;
        }

        /// <summary>
        /// Convert an Outlook object class number of an item to string
        /// </summary>
        /// <param name="ItemClass"></param>
        /// <returns>name of the item type</returns>
        internal static string ConvertItemClassToString(int ItemClass)
        {
            // Uses the same class numbers as ConvertItemClassToOlInspectorItemTypes but groups
            // some of them. 55, 56 and 57 all give "Meeting Response", and 49 to 52 all give "Task
            // Request", so the name cannot tell these apart. Any number not listed stays
            // "Unknown".
            string r = "Unknown";
            if (ItemClass == 4) r = "Recipient";
            if (ItemClass == 26) r = "Appointment";
            if (ItemClass == 53) r = "Meeting Request";
            if (ItemClass == 54) r = "Meeting Cancellation";
            if (ItemClass == 55) r = "Meeting Response";
            if (ItemClass == 56) r = "Meeting Response";
            if (ItemClass == 57) r = "Meeting Response";
            if (ItemClass == 40) r = "Contact";

            if (ItemClass == 42) r = "Journal";
            if (ItemClass == 43) r = "Mail";
            if (ItemClass == 45) r = "Post";
            if (ItemClass == 48) r = "Task";

            if (ItemClass == 49) r = "Task Request";
            if (ItemClass == 50) r = "Task Request";
            if (ItemClass == 51) r = "Task Request";
            if (ItemClass == 52) r = "Task Request";
            
            if (ItemClass == 69) r = "Distribution List";
            if (ItemClass == 46) r = "Report";
            if (ItemClass == 104) r = "Sharing";
            if (ItemClass == 176) r = "MobileItem";

            return r;
        }

        /// <summary>
        /// Convert a number of item as Discovery Property ItemType to OBDELIXOlExplorerItemTypes types
        /// </summary>
        /// <param name="ItemType"></param>
        /// <returns></returns>
        internal static OBDELIXOlExplorerItemTypes ConvertItemTypeToOlExplorerItemType(int ItemType)
        {
            // Maps an item type number from 0 to 7 onto a single explorer flag, with the same
            // numbering CheckOlExplorerItemTypes uses.
            switch (ItemType)
            {
                case 0: return OBDELIXOlExplorerItemTypes.olMailItem;
                case 1: return OBDELIXOlExplorerItemTypes.olAppointmentItem;
                case 2: return OBDELIXOlExplorerItemTypes.olContactItem;
                case 3: return OBDELIXOlExplorerItemTypes.olTaskItem;
                case 4: return OBDELIXOlExplorerItemTypes.olJournalItem;
                case 5: return OBDELIXOlExplorerItemTypes.olNoteItem;
                case 6: return OBDELIXOlExplorerItemTypes.olPostItem;
                case 7: return OBDELIXOlExplorerItemTypes.olDistributionListItem;
                // Any other number throws, so a caller passing an unchecked number has to catch
                // this exception.
                default: throw new Exception("ConvertItemTypeToOlExplorerItemType: Unknown Item");
            }
        }


        /// <summary>
        /// Tests one inspector flag for an item class number, with the same number-to-flag pairs as
        /// ConvertItemClassToOlInspectorItemTypes. A number not listed, for instance 0, returns
        /// false. Example: with items = olMail | olPost, item 45 gives true and item 26 gives
        /// false.
        /// </summary>
        internal static bool CheckOlInspectorItemTypes(OBDELIXOlInspectorItemTypes items, int item)
        {
            bool res = false;
            switch (item)
            {
                case 4: if ((items & OBDELIXOlInspectorItemTypes.olRecipient) != OBDELIXOlInspectorItemTypes.olRecipient) { return false; } return true;
                case 26: if ((items & OBDELIXOlInspectorItemTypes.olAppointment) != OBDELIXOlInspectorItemTypes.olAppointment) { return false; } return true;
                case 53: if ((items & OBDELIXOlInspectorItemTypes.olMeetingRequest) != OBDELIXOlInspectorItemTypes.olMeetingRequest) { return false; } return true;
                case 54: if ((items & OBDELIXOlInspectorItemTypes.olMeetingCancellation) != OBDELIXOlInspectorItemTypes.olMeetingCancellation) { return false; } return true;
                case 55: if ((items & OBDELIXOlInspectorItemTypes.olMeetingResponseNegative) != OBDELIXOlInspectorItemTypes.olMeetingResponseNegative) { return false; } return true;
                case 56: if ((items & OBDELIXOlInspectorItemTypes.olMeetingResponsePositive) != OBDELIXOlInspectorItemTypes.olMeetingResponsePositive) { return false; } return true;
                case 57: if ((items & OBDELIXOlInspectorItemTypes.olMeetingResponseTentative) != OBDELIXOlInspectorItemTypes.olMeetingResponseTentative) { return false; } return true;
                case 40: if ((items & OBDELIXOlInspectorItemTypes.olContact) != OBDELIXOlInspectorItemTypes.olContact) { return false; } return true;
                
                case 42: if ((items & OBDELIXOlInspectorItemTypes.olJournal) != OBDELIXOlInspectorItemTypes.olJournal) { return false; } return true;
                case 43: if ((items & OBDELIXOlInspectorItemTypes.olMail) != OBDELIXOlInspectorItemTypes.olMail) { return false; } return true;
                case 45: if ((items & OBDELIXOlInspectorItemTypes.olPost) != OBDELIXOlInspectorItemTypes.olPost) { return false; } return true;
                case 48: if ((items & OBDELIXOlInspectorItemTypes.olTask) != OBDELIXOlInspectorItemTypes.olTask) { return false; } return true;

                case 49: if ((items & OBDELIXOlInspectorItemTypes.olTaskRequest) != OBDELIXOlInspectorItemTypes.olTaskRequest) { return false; } return true;
                case 50: if ((items & OBDELIXOlInspectorItemTypes.olTaskRequestUpdate) != OBDELIXOlInspectorItemTypes.olTaskRequestUpdate) { return false; } return true;
                case 51: if ((items & OBDELIXOlInspectorItemTypes.olTaskRequestAccept) != OBDELIXOlInspectorItemTypes.olTaskRequestAccept) { return false; } return true;
                case 52: if ((items & OBDELIXOlInspectorItemTypes.olTaskRequestDecline) != OBDELIXOlInspectorItemTypes.olTaskRequestDecline) { return false; } return true;
                
                case 69: if ((items & OBDELIXOlInspectorItemTypes.olDistributionList) != OBDELIXOlInspectorItemTypes.olDistributionList) { return false; } return true;
                case 46: if ((items & OBDELIXOlInspectorItemTypes.olReport) != OBDELIXOlInspectorItemTypes.olReport) { return false; } return true;
                case 104: if ((items & OBDELIXOlInspectorItemTypes.olSharing) != OBDELIXOlInspectorItemTypes.olSharing) { return false; } return true;
                case 176: if ((items & OBDELIXOlInspectorItemTypes.olMobile) != OBDELIXOlInspectorItemTypes.olMobile) { return false; } return true;
            }
            return res;
        }

        /// <summary>
        /// Return true if the Item is contained in the items list
        /// </summary>
        /// <param name="items"></param>
        /// <param name="item"></param>
        /// <returns>Is contained</returns>
        internal static bool CheckOlInspectorItemTypes(OBDELIXOlInspectorItemTypes items, OBDELIXOlInspectorItemTypes item)
        {
            // When item has several bits set, all of them must be present in items; checking
            // olMail | olPost against items holding only olMail gives false.
            return ((items & item) == item);
        }

        /// <summary>
        /// Remove last ch character from string if its end with
        /// </summary>
        /// <param name="str"></param>
        /// <param name="ch"></param>
        /// <returns></returns>
        public static string WithoutLastChar(string str, char ch)
        {
            // An empty string comes back unchanged; otherwise the IndexOf call below examines only
            // the last position.
            if (str.Length == 0) return str;
            // Removes at most one character: "a//" with '/' gives "a/", and "abc" with '/' is
            // returned as is.
            if (str.IndexOf(ch, str.Length - 1, 1) == str.Length - 1)
                return str.Substring(0, str.Length - 1);
            return str;
        }

        /// <summary>
        /// String contains string
        /// </summary>
        /// <param name="whole"></param>
        /// <param name="part"></param>
        /// <returns></returns>
        public static bool ContainsOBDELIXStrings(string whole, string part)
        {
            // Culture-sensitive, case-sensitive search over the whole string under the current
            // culture; an empty part counts as contained.
            return (whole.IndexOf(part, 0, whole.Length) >= 0);
        }

        public static bool CompareOBDELIXStrings(string str1, string str2)
        {
            // Both strings are trimmed and compared ignoring case under OBDELIXCultureInfo, so "
            // Mail " and "MAIL" are equal. A null argument throws on Trim.
            if (String.Compare(str1.Trim(), str2.Trim(), true, OBDELIXCultureInfo) == 0) return true;
            return false;
        }

        public static void CallRemoteMethod(Object addinModule, string name, Object[] args)
        {
            Type type = addinModule.GetType();
            // Late-bound call that looks up a public method named "CallMethod" on the object's
            // runtime type and passes name and args as its two arguments. If the type lacks that
            // method, reflection throws. An exception thrown inside the method reaches the caller
            // wrapped by reflection.
            type.InvokeMember("CallMethod",
                BindingFlags.InvokeMethod,
                null, addinModule, new Object[] { name, args });
        }

        public static int IndexOfOBDELIXString(string source, string str)
        {
            // Case-insensitive search under the invariant culture; returns the index of the first
            // match or -1.
            return OBDELIXCultureInfo.CompareInfo.IndexOf(source, str, CompareOptions.IgnoreCase);
        }

        public static void ReleaseComObject(Object obj)
        {
            try
            {
            }
            catch
            {
                Log.AddWarning("Error ReleaseComObject " );
            }
        }

        internal static string GeneralHTMLFileName()
        {
            return "OBDELIXOlFormGeneral.html";
        }

        internal static string HTMLFullFileName(object AddinModule)
        {
            // GetTempPath ends with a directory separator, so plain concatenation gives
            // <temp>\ObroVik\OBDELIXOlFormGeneral.html. WriteStringsToFile creates the ObroVik
            // folder on the first save.
            return Path.GetTempPath() + "ObroVik\\" + Globals.GeneralHTMLFileName();
        }

        internal static string HTMLFileRootDir(object AddinModule)
        {
            // A null module gives an empty string, which DeleteHTMLRootDir treats as a directory
            // that does not exist.
            if (AddinModule == null) return String.Empty;

            string s = System.Environment.GetEnvironmentVariable("APPDATA");
            // Reads the module's AddinName property by reflection. A module without that property
            // makes InvokeMember throw, and a null value becomes an empty string through
            // Convert.ToString.
            string sAddinName = Convert.ToString(AddinModule.GetType().InvokeMember("AddinName", System.Reflection.BindingFlags.GetProperty, null, AddinModule, new object[] { }));

            // Example: an APPDATA of C:\Data\Roaming and an AddinName of Sample give
            // C:\Data\Roaming\Sample.
            s = s + "\\" + sAddinName;
            return s;
        }

    }
}
