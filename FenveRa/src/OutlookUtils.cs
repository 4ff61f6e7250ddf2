/*
 * Wraps late-bound calls into the host mail application's object model (inspectors, explorers,
 * items, folders and the MAPI namespace), each made through reflection InvokeMember so no interop
 * types are bound at compile time. Most getters turn a null argument or a failed call into a
 * sentinel such as null, an empty string, 0, -1 or false, often logging it, while a few rethrow or
 * let exceptions pass. Folder helpers build on one another: GetFolderInfo gathers several
 * single-value reads, IsUnderFolder climbs parents through GetParentFolder, and the inbox, outbox
 * and public-folder getters go through GetDefaultFolder. Intermediate COM objects are released
 * with ReleaseComObject, and many objects a method returns are left for the caller. The static
 * OutlookVersion steers GetFullFolderName, so it should hold the host version before that call.
 */
namespace FenveRa
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using FenveRa.Extensions;

    /// <summary>
    /// All members are static, and the only shared state is the OutlookVersion field below.
    /// </summary>
    internal class OutlookUtils
    {
        /// <summary>
        /// GetFullFolderName reads this field to choose between the FolderPath property, used for
        /// v2003 and later, and a manual walk up the Parent links. Until it is assigned it holds
        /// the enum's zero value, and that value decides the branch.
        /// </summary>
        public static OBDELIXOutlookVersion OutlookVersion;

        /// <summary>
        /// Finds an inspector's top-level window. An object that exposes IOLEWindow answers at
        /// once. Otherwise only a WordMail inspector of a version below v2007 is searched for by
        /// window class: v2003 marks the editor window with a temporary caption, and v2002 takes
        /// the first candidate with a non-empty title. Every other case, and any exception in the
        /// v2003 search, ends in IntPtr.Zero.
        /// </summary>
        public static IntPtr GetNewInspectorWindowHandle(object InspectorObj, OBDELIXOutlookVersion version, bool Visibility)
        {
            IntPtr inspectorWindowHandle = IntPtr.Zero;

            if (InspectorObj == null) return IntPtr.Zero;

            // An object that can report its own window through IOLEWindow needs no search, so this
            // path comes before every version-specific branch below.
            if (InspectorObj is WindowsAPI.IOLEWindow)
            {
                WindowsAPI.IOLEWindow OLEWind = null;

                OLEWind = InspectorObj as WindowsAPI.IOLEWindow;
                IntPtr hwnd;
                OLEWind.GetWindow(out hwnd);
                return hwnd;
            }
            if (IsWordMailInspector(InspectorObj))
            {
                // Only versions ordered before v2007 reach the switch. For v2007 and later, a
                // WordMail inspector without IOLEWindow falls through to IntPtr.Zero.
                if (version < OBDELIXOutlookVersion.v2007)
                {
                    WindowsAPI.FindWindowUtil f;
                    switch (version)
                    {
                        // The active editor window's caption is swapped for
                        // Globals.InspectorCaptionGuid so the class search below can pick this
                        // editor's window out of all windows of the same class. The saved caption
                        // is then put back before returning.
                        case OBDELIXOutlookVersion.v2003:

                            object WordEditor = null;
                            object wordActiveWindow = null;
                            try
                            {
                                WordEditor = GetInspectorWordEditor(InspectorObj);
                                if (WordEditor != null)
                                {
                                    // ActiveWindow and Caption are reached by reflection on the
                                    // WordEditor object. A null editor or window skips the search
                                    // and ends at the break, which returns IntPtr.Zero.
                                    wordActiveWindow = WordEditor.GetType().InvokeMember("ActiveWindow", System.Reflection.BindingFlags.GetProperty,
                                                null, WordEditor, new object[] { });
                                    if (wordActiveWindow != null)
                                    {
                                        // The current caption is saved first, so the restore below
                                        // can write it back once the search is done.
                                        string Caption = Convert.ToString(wordActiveWindow.GetType().InvokeMember("Caption", System.Reflection.BindingFlags.GetProperty,
                                            null, wordActiveWindow, new object[] { }));

                                        wordActiveWindow.GetType().InvokeMember("Caption", System.Reflection.BindingFlags.SetProperty,
                                            null, wordActiveWindow, new object[] { Globals.InspectorCaptionGuid });


                                        // Lists windows of class "_WwB" that carry the temporary
                                        // marker caption, starting from parent IntPtr.Zero.
                                        f = new WindowsAPI.FindWindowUtil(IntPtr.Zero, 0, "_WwB", Globals.InspectorCaptionGuid);
                                        var wndHandles = f.Handles;
                                        foreach (var wnd in wndHandles)
                                        {
                                            // Visibility picks which match to accept: the first
                                            // visible window when true, the first hidden one when
                                            // false. With no match, inspectorWindowHandle stays
                                            // IntPtr.Zero and that is returned after the caption
                                            // is restored.
                                            if (WindowsAPI.IsWindowVisible(wnd) == Visibility)
                                            {
                                                // GetAppHandle turns the matched editor window into
                                                // the handle that is returned for the inspector.
                                                inspectorWindowHandle = WindowsAPI.GetAppHandle(wnd);
                                                break;
                                            }
                                        }

                                        // An empty saved caption is replaced by the editor's Name,
                                        // so the restore never writes an empty caption back.
                                        if (Caption == String.Empty)
                                        {
                                            string Name = Convert.ToString(WordEditor.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty,
                                                null, WordEditor, new object[] { }));
                                            Caption = Name;
                                        }

                                        wordActiveWindow.GetType().InvokeMember("Caption", System.Reflection.BindingFlags.SetProperty,
                                            null, wordActiveWindow, new object[] { Caption });
                                        return inspectorWindowHandle;
                                    }
                                }

                            }
                            catch { }
                            finally
                            {
                            };

                            // Reached after an exception caught above or when the editor or its
                            // window is missing. The method then returns IntPtr.Zero.
                            break;
                        case OBDELIXOutlookVersion.v2002:
                            // An empty caption leaves the caption unfiltered, so every "_WwF"
                            // window is a candidate.
                            f = new WindowsAPI.FindWindowUtil(IntPtr.Zero, 0, "_WwF", "");
                            var wndHandles2002 = f.Handles;
                            foreach (var wnd in wndHandles2002)
                            {
                                // Each candidate is mapped to its application window, and the
                                // first one with a non-empty title is returned. If none has a
                                // title, the loop ends and IntPtr.Zero is returned, not the last
                                // candidate tried.
                                inspectorWindowHandle = WindowsAPI.GetAppHandle(wnd);
                                string text = WindowsAPI.GetWindowText(inspectorWindowHandle);
                                if (text.Length > 0)
                                    return inspectorWindowHandle;
                                else continue;
                            }

                            break;

                    }
                }
            }

            // Reached for non-WordMail inspectors without IOLEWindow, for versions below v2007
            // other than v2002 and v2003, and for every search that finds nothing.
            return IntPtr.Zero;

        }

        /// <summary>
        /// Does only the first step of GetNewInspectorWindowHandle. It returns the window reported
        /// through IOLEWindow, or IntPtr.Zero for null or for an object without that interface, and
        /// never falls back to a class-name search.
        /// </summary>
        public static IntPtr GetNotWordInspectorWindowHandle(object InspectorObj)
        {
            Log.AddMessage("GetNotWordInspectorWindowHandle");
            if (InspectorObj == null) return IntPtr.Zero;

            if (InspectorObj is WindowsAPI.IOLEWindow)
            {
                Log.AddMessage("WindowsAPI.IOLEWindow");
                WindowsAPI.IOLEWindow OLEWind = null;

                OLEWind = InspectorObj as WindowsAPI.IOLEWindow;
                IntPtr hwnd;
                OLEWind.GetWindow(out hwnd);
                return hwnd;
            }

            return IntPtr.Zero;
        }


        /// <summary>
        /// Reads the reading-pane layout from command-bar control states. FindControl(10, 31134) on
        /// CommandBars yields a control whose CommandBar is then searched for ids 7221, 7222 and
        /// 7223, in that order. The first control whose State is -1 decides the result as Right,
        /// Bottom or Off. For example, if 7221 reports 0 and 7222 reports -1, the result is Bottom
        /// and 7223 is never looked up. Exceptions are logged and rethrown.
        /// </summary>
        public static OBDELIXOlReadingPaneLayout ReadingPaneLayout_(object ExplorerObj)
        {
            try
            {
                object CommandBars = null;
                object FindCBR = null;
                object CommandBar = null;
                object FindCBRBottom = null;
                object FindCBRRight = null;
                object FindCBROff = null;

                try
                {

                    // Each step checks the previous result for null, so a missing bar or control
                    // ends the chain without error and falls through to the Off default below.
                    CommandBars = ExplorerObj.GetType().InvokeMember("CommandBars", System.Reflection.BindingFlags.GetProperty,
                        null, ExplorerObj, new object[] { });
                    if (CommandBars != null)
                        FindCBR = CommandBars.GetType().InvokeMember("FindControl", System.Reflection.BindingFlags.InvokeMethod,
                            null, CommandBars, new object[] { 10, 31134 });
                    if (FindCBR != null)
                        CommandBar = FindCBR.GetType().InvokeMember("CommandBar", System.Reflection.BindingFlags.GetProperty,
                            null, FindCBR, new object[] { });
                    if (CommandBar != null)
                    {
                        int ControlState = 0;
                        FindCBRRight = CommandBar.GetType().InvokeMember("FindControl", System.Reflection.BindingFlags.InvokeMethod,
                            null, CommandBar, new object[] { 1, 7221 });
                        if (FindCBRRight != null)
                        {
                            ControlState = Convert.ToInt32(FindCBRRight.GetType().InvokeMember("State", System.Reflection.BindingFlags.GetProperty,
                                null, FindCBRRight, new object[] { }));
                            if (ControlState == -1)
                                return OBDELIXOlReadingPaneLayout.Right;
                        }
                        FindCBRBottom = CommandBar.GetType().InvokeMember("FindControl", System.Reflection.BindingFlags.InvokeMethod,
                            null, CommandBar, new object[] { 1, 7222 });
                        if (FindCBRBottom != null)
                        {
                            ControlState = Convert.ToInt32(FindCBRBottom.GetType().InvokeMember("State", System.Reflection.BindingFlags.GetProperty,
                                null, FindCBRBottom, new object[] { }));
                            if (ControlState == -1)
                                return OBDELIXOlReadingPaneLayout.Bottom;
                        }
                        FindCBROff = CommandBar.GetType().InvokeMember("FindControl", System.Reflection.BindingFlags.InvokeMethod,
                            null, CommandBar, new object[] { 1, 7223 });
                        if (FindCBROff != null)
                        {
                            ControlState = Convert.ToInt32(FindCBROff.GetType().InvokeMember("State", System.Reflection.BindingFlags.GetProperty,
                                null, FindCBROff, new object[] { }));
                            if (ControlState == -1)
                                return OBDELIXOlReadingPaneLayout.Off;
                        }
                    }

                }
                finally
                {

                }

                // Off is also returned when no bar or control was found, so this value cannot be
                // told apart from a failed lookup.
                return OBDELIXOlReadingPaneLayout.Off;
            }
            catch (Exception e)
            {
                Log.AddException(e.Message, "OutlookClass.Utils.ReadingPaneLayout");
                // Rethrows after logging, unlike the inspector getters below, which return a
                // default value instead.
                throw e;
            }
        }

        /// <summary>
        /// Looks up the same three controls as ReadingPaneLayout_, but the answer rests only on the
        /// 7223 control. It is true when that control's State is -1. A missing bar, a missing
        /// control or any other state gives false, and exceptions are logged and rethrown.
        /// </summary>
        public static bool ReadingPaneOff(object ExplorerObj)
        {
            try
            {
                object CommandBars = null;
                object FindCBR = null;
                object CommandBar = null;
                object FindCBRBottom = null;
                object FindCBRRight = null;
                object FindCBROff = null;

                try
                {

                    CommandBars = ExplorerObj.GetType().InvokeMember("CommandBars", System.Reflection.BindingFlags.GetProperty,
                        null, ExplorerObj, new object[] { });
                    if (CommandBars != null)
                        FindCBR = CommandBars.GetType().InvokeMember("FindControl", System.Reflection.BindingFlags.InvokeMethod,
                            null, CommandBars, new object[] { 10, 31134 });
                    if (FindCBR != null)
                        CommandBar = FindCBR.GetType().InvokeMember("CommandBar", System.Reflection.BindingFlags.GetProperty,
                            null, FindCBR, new object[] { });
                    if (CommandBar != null)
                    {
                        int ControlState = 0;
                        FindCBRRight = CommandBar.GetType().InvokeMember("FindControl", System.Reflection.BindingFlags.InvokeMethod,
                            null, CommandBar, new object[] { 1, 7221 });
                        if (FindCBRRight != null)
                            ControlState = Convert.ToInt32(FindCBRRight.GetType().InvokeMember("State", System.Reflection.BindingFlags.GetProperty,
                                null, FindCBRRight, new object[] { }));
                        FindCBRBottom = CommandBar.GetType().InvokeMember("FindControl", System.Reflection.BindingFlags.InvokeMethod,
                            null, CommandBar, new object[] { 1, 7222 });
                        if (FindCBRBottom != null)
                            ControlState = Convert.ToInt32(FindCBRBottom.GetType().InvokeMember("State", System.Reflection.BindingFlags.GetProperty,
                                null, FindCBRBottom, new object[] { }));
                        FindCBROff = CommandBar.GetType().InvokeMember("FindControl", System.Reflection.BindingFlags.InvokeMethod,
                            null, CommandBar, new object[] { 1, 7223 });
                        if (FindCBROff != null)
                        {
                            ControlState = Convert.ToInt32(FindCBROff.GetType().InvokeMember("State", System.Reflection.BindingFlags.GetProperty,
                                null, FindCBROff, new object[] { }));
                            if (ControlState == -1)
                                return true;
                        }
                    }

                }
                finally
                {

                }
                return false;
            }
            catch (Exception e)
            {
                Log.AddException(e.Message, "OutlookClass.Utils.ReadingPaneOff");
                throw e;
            }

        }

        /// <summary>
        /// Passes the pane to IsPaneVisible as its integer value. A COM or conversion failure is
        /// logged and rethrown instead of being read as false.
        /// </summary>
        public static bool IsExplorerPaneVisible(object ExplorerObj, OBDELIXOlPane OLPane)
        {
            try
            {
                return Convert.ToBoolean(ExplorerObj.GetType().InvokeMember("IsPaneVisible", System.Reflection.BindingFlags.InvokeMethod, null, ExplorerObj, new object[] { (int)OLPane }));
            }
            catch (Exception e)
            {
                Log.AddException(e.Message, "OutlookClass.Utils.IsExplorerPaneVisible");
                throw e;
            }
        }

        /// <summary>
        /// Returns the inspector's CurrentItem. A null inspector or a failed read gives null, and a
        /// failure is also logged as an exception.
        /// </summary>
        public static object GetInspectorCurrentItem(object InspectorObj)
        {
            Log.AddMessage("GetInspectorCurrentItem");

            if (InspectorObj == null) return null;

            try
            {

                return InspectorObj.GetType().InvokeMember("CurrentItem", System.Reflection.BindingFlags.GetProperty,
                    null, InspectorObj, new object[] { });
            }
            catch (Exception e)
            {
                Log.AddException(e.Message, "OutlookClass.Utils.GetInspectorCurrentItem");
                return null;
            }
        }

        /// <summary>
        /// The index goes straight to the collection's Item method. An index the collection rejects
        /// makes the call throw, which is logged and turned into null.
        /// </summary>
        public static object GetInspectorItem(object InspectorsObj, int index)
        {
            if (InspectorsObj == null) return null;

            try
            {
                return InspectorsObj.GetType().InvokeMember("Item", System.Reflection.BindingFlags.InvokeMethod,
                    null, InspectorsObj, new object[] { index });
            }
            catch (Exception e)
            {
                Log.AddException(e.Message, "OutlookClass.Utils.GetInspectorItem");
                return null;
            }

        }

        /// <summary>
        /// Convert.ToString turns a null property value into an empty string, so a null result
        /// always means the inspector was null or the read failed.
        /// </summary>
        public static string GetInspectorCaption(object InspectorObj)
        {
            if (InspectorObj == null) return null;

            try
            {
                return Convert.ToString(InspectorObj.GetType().InvokeMember("Caption", System.Reflection.BindingFlags.GetProperty,
                    null, InspectorObj, new object[] { }));
            }
            catch (Exception e)
            {
                Log.AddException(e.Message, "OutlookClass.Utils.GetInspectorCaption");
                return null;
            }

        }

        /// <summary>
        /// -1 marks both a null collection and a failed read, which keeps either case apart from a
        /// real count of zero.
        /// </summary>
        public static int GetInspectorsCount(object InspectorsObj)
        {
            if (InspectorsObj == null) return -1;

            try
            {
                return Convert.ToInt32(InspectorsObj.GetType().InvokeMember("Count", System.Reflection.BindingFlags.GetProperty,
                    null, InspectorsObj, new object[] { }));
            }
            catch (Exception e)
            {
                Log.AddException(e.Message, "OutlookClass.Utils.GetInspectorsCount");
                return -1;
            }
        }

        /// <summary>
        /// Unlike the other inspector getters, a null argument throws ArgumentNullException, while
        /// a failed read returns false. The result is true only when EditorType is exactly 4.
        /// </summary>
        public static bool IsWordPostInspector(object InspectorsObj)
        {
            if (InspectorsObj == null) throw new ArgumentNullException("InspectorsObj");

            try
            {
                int EditorType = Convert.ToInt32(InspectorsObj.GetType().InvokeMember("EditorType", System.Reflection.BindingFlags.GetProperty,
                    null, InspectorsObj, new object[] { }));
                return EditorType == 4;
            }
            catch (Exception e)
            {
                Log.AddException(e.Message, "OutlookClass.Utils.IsWordPostInspector");
                return false;
            }

        }
        /// <summary>
        /// Returns null for a null inspector or a failed read. The v2003 branch of
        /// GetNewInspectorWindowHandle uses the object returned here to reach the editor's active
        /// window.
        /// </summary>
        public static object GetInspectorWordEditor(object InspectorObj)
        {
            if (InspectorObj == null) return null;

            try
            {
                return InspectorObj.GetType().InvokeMember("WordEditor", System.Reflection.BindingFlags.GetProperty,
                    null, InspectorObj, new object[] { });
            }
            catch (Exception e)
            {
                Log.AddException(e.Message, "OutlookClass.Utils.GetInspectorWordEditor");
                return null;
            }
        }
        /// <summary>
        /// Same shape as GetInspectorWordEditor for the HTMLEditor property: null for a null
        /// inspector or a failed read, with the failure logged.
        /// </summary>
        public static object GetInspectorHTMLEditor(object InspectorObj)
        {
            if (InspectorObj == null) return null;

            try
            {
                return InspectorObj.GetType().InvokeMember("HTMLEditor", System.Reflection.BindingFlags.GetProperty,
                    null, InspectorObj, new object[] { });
            }
            catch (Exception e)
            {
                Log.AddException(e.Message, "OutlookClass.Utils.GetInspectorHTMLEditor");
                return null;
            }
        }
        /// <summary>
        /// There is no catch here. A null editor throws ArgumentNullException, and a failed read
        /// passes its exception on to the caller.
        /// </summary>
        public static int GetWordEditorProtectionType(object WordEditor)
        {
            if (WordEditor == null) throw new ArgumentNullException("WordEditor");

            return Convert.ToInt32(WordEditor.GetType().InvokeMember("ProtectionType", System.Reflection.BindingFlags.GetProperty,
                    null, WordEditor, new object[] { }));


        }
        /// <summary>
        /// Like GetWordEditorProtectionType, there is no catch. A null editor throws, and any
        /// failure reading designMode reaches the caller.
        /// </summary>
        public static string GetHTMLEditorDesignMode(object HTMLEditor)
        {
            if (HTMLEditor == null) throw new ArgumentNullException("HTMLEditor");

            return Convert.ToString(HTMLEditor.GetType().InvokeMember("designMode", System.Reflection.BindingFlags.GetProperty,
                    null, HTMLEditor, new object[] { }));


        }

        /// <summary>
        /// 0 stands for both a null inspector and a failed read. IsWordPostInspector tests the same
        /// EditorType property against 4.
        /// </summary>
        public static int GetInspectorEditorType(object InspectorObj)
        {
            if (InspectorObj == null) return 0;

            try
            {
                return Convert.ToInt32(InspectorObj.GetType().InvokeMember("EditorType", System.Reflection.BindingFlags.GetProperty,
                    null, InspectorObj, new object[] { }));
            }
            catch (Exception e)
            {
                Log.AddException(e.Message, "OutlookClass.Utils.GetInspectorEditorType");
                return 0;
            }
        }

        /// <summary>
        /// MessageClass is read with a null argument array, which InvokeMember accepts for a
        /// property without parameters. A null item and a failed read both yield an empty string,
        /// each logged as a warning.
        /// </summary>
        public static string GetItemMessageClass(object ItemObj)
        {
            if (ItemObj == null)
            {
                Log.AddWarning("ItemObj is null");
                return String.Empty;
            }
            string messageClass = String.Empty;
            try
            {
                messageClass = Convert.ToString(ItemObj.GetType().InvokeMember("MessageClass", System.Reflection.BindingFlags.GetProperty,
                    null, ItemObj, null));
            }
            catch (Exception e)
            {
                Log.AddWarning("GetItemMessageClass error: " + e.Message);
                messageClass = String.Empty;
            }

            return messageClass;

        }

        /// <summary>
        /// There is no null check. A null item throws a NullReferenceException inside the try, and
        /// the catch turns it into an empty string, so a null item and a failed read look the same.
        /// </summary>
        public static string GetItemEntryID(object ItemObj)
        {
            string entryID = string.Empty;

            try
            {
                entryID = Convert.ToString(ItemObj.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty,
                    null, ItemObj, null));
            }
            catch
            {
                entryID = String.Empty;
            }
            return entryID;
        }

        /// <summary>
        /// As in GetItemEntryID, a null item or a failed read ends in the catch and returns false.
        /// </summary>
        public static bool GetItemSent(object ItemObj)
        {
            bool sent = false;

            try
            {
                sent = Convert.ToBoolean(ItemObj.GetType().InvokeMember("Sent", System.Reflection.BindingFlags.GetProperty,
                    null, ItemObj, null));
            }
            catch
            {
                sent = false;
            }

            return sent;
        }

        /// <summary>
        /// Chains GetInspectorCurrentItem and GetItemMessageClass, and each of them already maps
        /// null and failures to a default. The result is empty when the inspector is null, has no
        /// current item, or any read fails.
        /// </summary>
        public static string GetInspectorMessageClass(object InspectorObj)
        {
            string messageClass = string.Empty;

            object Item = null;

            try
            {
                Item = GetInspectorCurrentItem(InspectorObj);
                if (Item != null)
                {
                    messageClass = GetItemMessageClass(Item);
                }
            }
            catch
            {
                messageClass = String.Empty;
            }
            finally
            {

            }

            return messageClass;
        }

        /// <summary>
        /// A null inspector or an object without IsWordMail throws inside the try and gives false.
        /// For that reason GetNewInspectorWindowHandle skips its class search for such objects.
        /// </summary>
        public static bool IsWordMailInspector(object InspectorObj)
        {
            bool isWordMail = false;

            try
            {
                isWordMail = Convert.ToBoolean(InspectorObj.GetType().InvokeMember("IsWordMail", System.Reflection.BindingFlags.GetProperty,
                    null, InspectorObj, null));
            }
            catch
            {
                isWordMail = false;
            }

            return isWordMail;
        }

        /// <summary>
        /// Builds a backslash-separated folder path without a leading backslash. From v2003 on it
        /// uses FolderPath; before that it walks the Parent links by hand. Leading backslashes are
        /// stripped at the end, so "\\Mailbox\Inbox" becomes "Mailbox\Inbox". Failures are logged
        /// as warnings, and the method returns whatever was built so far, possibly an empty string.
        /// </summary>
        public static string GetFullFolderName(object FolderObj)
        {
            if (FolderObj == null)
            {
                Log.AddWarning("GetFullFolderName: FolderObj is null");
                return String.Empty;
            }

            string fullFolderName = String.Empty;

            // The static OutlookVersion, not a parameter, picks the branch.
            if (OutlookVersion >= OBDELIXOutlookVersion.v2003)
            {
                try
                {
                    fullFolderName = Convert.ToString(FolderObj.GetType().InvokeMember("FolderPath", System.Reflection.BindingFlags.GetProperty,
                       null, FolderObj, null));
                }
                catch (Exception e)
                {
                    Log.AddWarning("GetFullFolderName.FolderPath Error: " + e.Message);
                }
            }
            else
            {
                try
                {
                    object curFolderObj = null;

                    object tempFolderObj = null;

                    IntPtr resPtr = new IntPtr();

                    resPtr = IntPtr.Zero;

                    Guid iidholder;

                    // This interface id is tested on every folder in the walk. A folder object
                    // that does not answer QueryInterface for it ends the climb.
                    iidholder = new System.Guid("00063006-0000-0000-C000-000000000046");


                    // GetIUnknownForObject adds a reference, and the Release right after
                    // QueryInterface drops it again.
                    IntPtr unkPtr = Marshal.GetIUnknownForObject(FolderObj);

                    if (unkPtr == IntPtr.Zero) return String.Empty;

                    string Name;
                    string FolderEntryID;
                    string TempFolderEntryID;

                    try
                    {
                        // tempFolderObj is the folder being visited. It is released right after
                        // its parent has been fetched, or in the finally below if the loop stops
                        // while on it.
                        tempFolderObj = Marshal.GetObjectForIUnknown(unkPtr);
                        curFolderObj = tempFolderObj;

                        // resPtr is non-zero only when the folder supports the interface, which
                        // decides whether the loop body runs. The pointer is used only as that
                        // flag and is released at the start of the body.
                        Marshal.QueryInterface(unkPtr, ref iidholder, out resPtr);
                        Marshal.Release(unkPtr);
                        while (resPtr != IntPtr.Zero)
                        {
                            Marshal.Release(resPtr);
                            resPtr = IntPtr.Zero;

                            Name = Convert.ToString(tempFolderObj.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty,
                                null, tempFolderObj, null));
                            FolderEntryID = Convert.ToString(tempFolderObj.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty,
                                null, tempFolderObj, null));


                            // Each named folder is put in front of the path built so far, so
                            // walking from Inbox up to its store gives "\Store\Inbox". A folder
                            // with an empty name adds nothing, and the loop ends there because
                            // resPtr was already cleared.
                            if (!string.IsNullOrEmpty(Name))
                            {
                                fullFolderName = "\\" + Name + fullFolderName;

                                try
                                {
                                    // A failed Parent read ends the climb: curFolderObj becomes
                                    // null, tempFolderObj is released and cleared, and resPtr
                                    // stays zero.
                                    curFolderObj = tempFolderObj.GetType().InvokeMember("Parent", System.Reflection.BindingFlags.GetProperty,
                                        null, tempFolderObj, null);
                                }
                                catch
                                {
                                    curFolderObj = null;
                                }
                                finally
                                {
                                    Marshal.ReleaseComObject(tempFolderObj);
                                    tempFolderObj = null;
                                }

                                if (curFolderObj != null)
                                {
                                    // The parent becomes the next folder to visit only if it also
                                    // answers QueryInterface for the interface. A parent that does
                                    // not leaves resPtr zero and is released in the finally.
                                    unkPtr = Marshal.GetIUnknownForObject(curFolderObj);
                                    Marshal.QueryInterface(unkPtr, ref iidholder, out resPtr);
                                    Marshal.Release(unkPtr);

                                    tempFolderObj = curFolderObj;

                                }
                                if (tempFolderObj != null)
                                {
                                    TempFolderEntryID = Convert.ToString(tempFolderObj.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty,
                                        null, tempFolderObj, null));
                                    // A parent whose EntryID equals the child's ends the loop.
                                    // This keeps a folder that reports itself as its own parent
                                    // from being visited again.
                                    if (Globals.CompareOBDELIXStrings(FolderEntryID, TempFolderEntryID))
                                    {
                                        resPtr = IntPtr.Zero;
                                    }
                                }

                            }
                        }
                    }
                    finally
                    {
                        if (tempFolderObj != null)
                        {
                            Marshal.ReleaseComObject(tempFolderObj);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.AddWarning("GetFullFolderName error: " + e.Message);
                }
            }

            // Removes every leading backslash, one per pass: "\\A\B" takes two passes to become
            // "A\B". An empty string, or one without a leading backslash, passes through
            // unchanged.
            while (true)
            {
                if ((fullFolderName != String.Empty) && (fullFolderName[0] == '\\'))
                {
                    fullFolderName = fullFolderName.Remove(0, 1);
                    continue;
                }
                break;
            }

            return fullFolderName;
        }

        /// <summary>
        /// Returns an empty string for a null folder or a failed read, and logs a warning only for
        /// the failure.
        /// </summary>
        internal static string GetFolderEntryID(object FolderObj)
        {
            try
            {
                if (FolderObj != null)
                    return Convert.ToString(FolderObj.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty,
                       null, FolderObj, new object[] { }));
                else return String.Empty;
            }
            catch (Exception e)
            {
                Log.AddWarning("GetFolderEntryID error: " + e.Message);
                return String.Empty;
            }
        }

        /// <summary>
        /// True only when a non-empty EntryID could be read. A null folder, a failed read and an
        /// empty ID all log a warning and return false.
        /// </summary>
        internal static bool CheckPossibilityOpenFolder(object FolderObj)
        {
            string EntryID = String.Empty;
            try
            {
                if (FolderObj != null)
                {
                    EntryID = Convert.ToString(FolderObj.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty,
                       null, FolderObj, new object[] { }));
                }
            }
            catch (Exception e)
            {
                EntryID = String.Empty;
                Log.AddWarning("CheckPossibilityOpenFolder: " + e.Message);
            }
            if (EntryID == String.Empty)
            {
                Log.AddWarning("It is not possible open the folder.");
            }

            return EntryID != String.Empty;
        }

        /// <summary>
        /// 0 stands for a null folder and for a failed read alike.
        /// </summary>
        internal static int GetDefaultItemType(object FolderObj)
        {
            try
            {
                if (FolderObj != null)
                    return Convert.ToInt32(FolderObj.GetType().InvokeMember("DefaultItemType", System.Reflection.BindingFlags.GetProperty,
                       null, FolderObj, new object[] { }));
                else return 0;
            }
            catch
            {
                return 0;
            }
        }

        internal static string GetFolderMessageClass(object FolderObj)
        {
            try
            {
                if (FolderObj != null)
                    return Convert.ToString(FolderObj.GetType().InvokeMember("DefaultMessageClass", System.Reflection.BindingFlags.GetProperty,
                       null, FolderObj, new object[] { }));
                else return String.Empty;
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// For a null or unreadable folder, this passes 0 to
        /// Globals.ConvertItemTypeToOlExplorerItemType, so that converter decides what 0 maps to.
        /// </summary>
        internal static OBDELIXOlExplorerItemTypes GetExplorerItemType(object FolderObj)
        {
            return Globals.ConvertItemTypeToOlExplorerItemType(GetDefaultItemType(FolderObj));
        }

        /// <summary>
        /// Empty string for a null folder or a failed read, without logging.
        /// </summary>
        internal static string GetWebViewURL(object FolderObj)
        {
            try
            {
                if (FolderObj != null)
                    return Convert.ToString(FolderObj.GetType().InvokeMember("WebViewURL", System.Reflection.BindingFlags.GetProperty,
                       null, FolderObj, new object[] { }));
                else return String.Empty;
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// false for a null folder or a failed read, so an unreadable folder looks the same as one
        /// with web view turned off.
        /// </summary>
        internal static bool GetWebViewOn(object FolderObj)
        {
            try
            {
                if (FolderObj != null)
                    return Convert.ToBoolean(FolderObj.GetType().InvokeMember("WebViewOn", System.Reflection.BindingFlags.GetProperty,
                       null, FolderObj, new object[] { }));
                else return false;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Fills five outputs from one folder through the single-value getters, each of which
        /// already falls back to its own default. A null folder leaves every output unchanged.
        /// Anything escaping the getters resets all five to empty, 0 or false, including those
        /// already filled. FolderObj is passed by ref but never reassigned.
        /// </summary>
        internal static void GetFolderInfo(ref object FolderObj, ref string FullFolderName, ref int DefaultItemType,
            ref string WebViewURL, ref bool WebViewOn, ref string EntryID)
        {
            if (FolderObj != null)
            {
                try
                {
                    FullFolderName = OutlookUtils.GetFullFolderName(FolderObj);
                    DefaultItemType = OutlookUtils.GetDefaultItemType(FolderObj);
                    WebViewURL = GetWebViewURL(FolderObj);
                    WebViewOn = GetWebViewOn(FolderObj);
                    EntryID = OutlookUtils.GetFolderEntryID(FolderObj);
                }
                catch
                {
                    FullFolderName = String.Empty;
                    DefaultItemType = 0;
                    WebViewURL = String.Empty;
                    WebViewOn = false;
                    EntryID = String.Empty;
                }
            }
        }

        /// <summary>
        /// Returns the parent only when its Class property is 2. Any other parent is released and
        /// null is returned, so a climb stops with null at the top of a folder tree. IsUnderFolder
        /// and GetPublicFolders release a non-null result themselves.
        /// </summary>
        internal static object GetParentFolder(object FolderObj)
        {
            if (FolderObj == null) return null;

            try
            {
                object ParentFolder = null;
                try
                {
                    ParentFolder = FolderObj.GetType().InvokeMember("Parent", System.Reflection.BindingFlags.GetProperty,
                       null, FolderObj, new object[] { });
                }
                catch
                {
                    ParentFolder = null;
                }
                if (ParentFolder != null)
                {
                    int FolderClass = Convert.ToInt32(ParentFolder.GetType().InvokeMember("Class", System.Reflection.BindingFlags.GetProperty,
                       null, ParentFolder, new object[] { }));
                    if (FolderClass != 2) //olMAPIFolder = 2
                    {
                        Marshal.ReleaseComObject(ParentFolder);
                        return null;
                    }
                }
                return ParentFolder;
            }
            catch
            {
                return null;
            }

        }

        internal static string GetFolderName(object FolderObj)
        {
            try
            {
                if (FolderObj != null)
                    return Convert.ToString(FolderObj.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty,
                       null, FolderObj, new object[] { }));
                else return String.Empty;
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Two folders match only when both EntryIDs are non-empty and Globals.CompareOBDELIXStrings
        /// accepts them. A null object, an empty ID or a failed read gives false, so two folders
        /// without IDs never compare equal.
        /// </summary>
        internal static bool CompareFolders(object FolderObj1, object FolderObj2)
        {
            string FolderEntryID1 = String.Empty;
            string FolderEntryID2 = String.Empty;

            if (FolderObj1 == null || FolderObj2 == null) return false;

            try
            {
                FolderEntryID1 = Convert.ToString(FolderObj1.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty,
                   null, FolderObj1, new object[] { }));
                if (FolderEntryID1 == String.Empty) return false;
                FolderEntryID2 = Convert.ToString(FolderObj2.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty,
                    null, FolderObj2, new object[] { }));
                if (FolderEntryID2 == String.Empty) return false;

            }
            catch
            {
                return false;
            }

            return Globals.CompareOBDELIXStrings(FolderEntryID1, FolderEntryID2);
        }

        /// <summary>
        /// Compares a folder with an ID the caller already holds. An empty ID argument, or an empty
        /// or unreadable folder ID, gives false before Globals.CompareOBDELIXStrings is reached.
        /// </summary>
        internal static bool CompareFolders(object FolderObj, string FolderEntryID)
        {
            if (FolderObj == null || FolderEntryID.Length == 0) return false;

            string FolderEntryID2 = String.Empty;

            try
            {
                FolderEntryID2 = Convert.ToString(FolderObj.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty,
                   null, FolderObj, new object[] { }));
                if (FolderEntryID2 == String.Empty) return false;
            }
            catch
            {
                return false;
            }

            return Globals.CompareOBDELIXStrings(FolderEntryID2, FolderEntryID);
        }

        /// <summary>
        /// Applies a web view URL and flag, then reads the URL back. When
        /// Globals.CompareOBDELIXStrings finds the read-back URL differs from the requested one,
        /// both old values are written back and a warning names the folder. Exceptions stop the
        /// method and are not passed on.
        /// </summary>
        internal static void SetWebView(object FolderObj, string WebViewURL, bool WebViewOn)
        {
            try
            {
                if (FolderObj != null)
                {
                    // The old values are captured before writing so the rollback below can restore
                    // them.
                    string OldWebViewURL = GetWebViewURL(FolderObj);
                    bool OldWebViewOn = GetWebViewOn(FolderObj);

                    FolderObj.GetType().InvokeMember("WebViewURL", System.Reflection.BindingFlags.SetProperty,
                       null, FolderObj, new object[] { WebViewURL });
                    FolderObj.GetType().InvokeMember("WebViewOn", System.Reflection.BindingFlags.SetProperty,
                       null, FolderObj, new object[] { WebViewOn });

                    string NewWebViewURL = GetWebViewURL(FolderObj);
                    GetWebViewOn(FolderObj);
                    if (!Globals.CompareOBDELIXStrings(WebViewURL, NewWebViewURL))
                    {
                        FolderObj.GetType().InvokeMember("WebViewURL", System.Reflection.BindingFlags.SetProperty,
                           null, FolderObj, new object[] { OldWebViewURL });
                        FolderObj.GetType().InvokeMember("WebViewOn", System.Reflection.BindingFlags.SetProperty,
                           null, FolderObj, new object[] { OldWebViewOn });
                        string FolderName = OutlookUtils.GetFolderName(FolderObj);
                        Log.AddWarning("Impossible to set the WebViewURL property for the '" + FolderName + "' folder.");
                    }
                }
            }
            catch
            {
                OutlookUtils.GetFullFolderName(FolderObj);
            }
        }

        /// <summary>
        /// ActiveExplorer is called as a method. A null application gives null, and a failure is
        /// reported through ExceptionManager.ProcessError before null is returned.
        /// </summary>
        internal static object GetActiveExplorer(object OutlookAppObj)
        {
            try
            {
                if (OutlookAppObj != null)
                {
                    return OutlookAppObj.GetType().InvokeMember("ActiveExplorer", System.Reflection.BindingFlags.InvokeMethod,
                       null, OutlookAppObj, new object[] { });
                }
                return null;
            }
            catch (Exception e)
            {
                FenveRa.Extensions.ExceptionManager.ProcessError(e, null, "GetActiveExplorer");
                return null;
            }
        }

        /// <summary>
        /// Activates the active explorer, then releases the reference GetActiveExplorer returned.
        /// The release sits in a finally, so it also runs when Activate throws, and errors go to
        /// ExceptionManager.ProcessError.
        /// </summary>
        internal static void ActiveExplorerActivate(object OutlookAppObj)
        {
            try
            {
                if (OutlookAppObj != null)
                {
                    object ExplorerObj = GetActiveExplorer(OutlookAppObj);
                    try
                    {
                        if (ExplorerObj != null)
                        {
                            Log.AddMessage("ActiveExplorerActivate");
                            ExplorerObj.GetType().InvokeMember("Activate", System.Reflection.BindingFlags.InvokeMethod,
                           null, ExplorerObj, new object[] { });
                        }
                    }
                    finally
                    {
                        if (ExplorerObj != null)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(ExplorerObj);
                            ExplorerObj = null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FenveRa.Extensions.ExceptionManager.ProcessError(e, null, "ActiveExplorerActivate");
            }
        }

        /// <summary>
        /// Same pattern as GetActiveExplorer for ActiveInspector: null for a null application or a
        /// failure, and the failure is reported through ExceptionManager.ProcessError.
        /// </summary>
        internal static object GetActiveInspector(object OutlookAppObj)
        {
            try
            {
                if (OutlookAppObj != null)
                {
                    return OutlookAppObj.GetType().InvokeMember("ActiveInspector", System.Reflection.BindingFlags.InvokeMethod,
                       null, OutlookAppObj, new object[] { });
                }
                return null;
            }
            catch (Exception e)
            {
                FenveRa.Extensions.ExceptionManager.ProcessError(e, null, "GetActiveInspector");
                return null;
            }
        }

        /// <summary>
        /// Scans Explorers from index 1 through Count and returns the first explorer whose window
        /// handle, cast to int, equals ExplorerWindowHandle. Explorers that do not match are
        /// released during the scan, the match is returned unreleased, and the collection is
        /// released in the finally. With Count 3 and a match at index 2, item 1 is released, item 2
        /// is returned and item 3 is never fetched. A failure on any item releases it and returns
        /// null without trying the rest.
        /// </summary>
        internal static object GetExplorerByHandle(object OutlookAppObj, int ExplorerWindowHandle)
        {
            try
            {
                object ExplorersObj = null;

                try
                {
                    ExplorersObj = OutlookAppObj.GetType().InvokeMember("Explorers", System.Reflection.BindingFlags.GetProperty,
                        null, OutlookAppObj, new object[] { });
                    if (ExplorersObj != null)
                    {
                        int ExpCount = 0;

                        ExpCount = Convert.ToInt32(ExplorersObj.GetType().InvokeMember("Count", System.Reflection.BindingFlags.GetProperty,
                            null, ExplorersObj, new object[] { }));

                        for (int i = 1; i <= ExpCount; i++)
                        {
                            object ExpObj = null;

                            try
                            {
                                ExpObj = ExplorersObj.GetType().InvokeMember("Item", System.Reflection.BindingFlags.GetProperty,
                                    null, ExplorersObj, new object[] { i });

                                if (ExpObj != null)
                                {
                                    int ExpHandle = (int)WindowsAPI.GetExplorerWindowHandle(ExpObj);
                                    if (ExpHandle == ExplorerWindowHandle) return ExpObj;
                                    else
                                    {
                                        Marshal.ReleaseComObject(ExpObj);
                                        ExpObj = null;
                                    }
                                }
                            }
                            catch
                            {
                                if (ExpObj != null)
                                {
                                    Marshal.ReleaseComObject(ExpObj);
                                    ExpObj = null;
                                }
                                return null;
                            }
                        }

                    }
                }
                finally
                {
                    if (ExplorersObj != null)
                        Marshal.ReleaseComObject(ExplorersObj);
                }
            }
            catch (Exception e)
            {
                FenveRa.Extensions.ExceptionManager.ProcessError(e, null, "ExplorersByHandle");
            }

            return null;

        }

        /// <summary>
        /// Returns the Explorers collection unreleased. A null application or a failed read gives
        /// null, and the failure is reported through ExceptionManager.ProcessError.
        /// </summary>
        internal static object GetExplorers(object OutlookAppObj)
        {
            try
            {
                if (OutlookAppObj != null)
                {
                    return OutlookAppObj.GetType().InvokeMember("Explorers", System.Reflection.BindingFlags.GetProperty,
                       null, OutlookAppObj, new object[] { });
                }
            }
            catch (Exception e)
            {
                FenveRa.Extensions.ExceptionManager.ProcessError(e, null, "GetExplorersObj");
            }

            return null;

        }

        /// <summary>
        /// Returns 0 when the application is null, -1 after a failure, and otherwise Count. The
        /// collection fetched for the count is released before returning.
        /// </summary>
        internal static int ExplorersCount(object OutlookAppObj)
        {
            int explorersCount = 0;
            try
            {
                object Exps = null;
                try
                {
                    if (OutlookAppObj != null)
                    {

                        Exps = OutlookAppObj.GetType().InvokeMember("Explorers", System.Reflection.BindingFlags.GetProperty,
                           null, OutlookAppObj, new object[] { });

                        if (Exps != null)
                        {
                            explorersCount = Convert.ToInt32(Exps.GetType().InvokeMember("Count", System.Reflection.BindingFlags.GetProperty,
                                null, Exps, new object[] { }));
                        }

                    }
                }
                finally
                {
                    if (Exps != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(Exps);
                        Exps = null;
                    }
                }
            }
            catch (Exception e)
            {
                explorersCount = -1;
                FenveRa.Extensions.ExceptionManager.ProcessError(e, null, "ExplorersCount");
            }

            return explorersCount;

        }

        /// <summary>
        /// Same contract as ExplorersCount for the Inspectors collection: 0 for a null application,
        /// -1 after a failure.
        /// </summary>
        internal static int InspectorsCount(object OutlookAppObj)
        {
            int inspectorsCount = 0;
            try
            {
                object Insps = null;
                try
                {
                    if (OutlookAppObj != null)
                    {

                        Insps = OutlookAppObj.GetType().InvokeMember("Inspectors", System.Reflection.BindingFlags.GetProperty,
                           null, OutlookAppObj, new object[] { });

                        if (Insps != null)
                        {
                            inspectorsCount = Convert.ToInt32(Insps.GetType().InvokeMember("Count", System.Reflection.BindingFlags.GetProperty,
                                null, Insps, new object[] { }));
                        }

                    }
                }
                finally
                {
                    if (Insps != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(Insps);
                        Insps = null;
                    }
                }
            }
            catch (Exception e)
            {
                inspectorsCount = -1;
                FenveRa.Extensions.ExceptionManager.ProcessError(e, null, "InspectorsCount");
            }

            return inspectorsCount;

        }

        /// <summary>
        /// The OutlookVersion parameter, not the static field of the same name, picks the source.
        /// v2002 maps the Offline flag to olOffline or olOnline, v2003 and later cast the session's
        /// ExchangeConnectionMode into the enum, and any other version leaves olUnknown. On
        /// failure, the mode reached so far is logged and returned.
        /// </summary>
        internal static OBDELIXOlExchangeConnectionMode GetExchangeConnectionMode(object OutlookAppObj, OBDELIXOutlookVersion OutlookVersion)
        {
            Log.AddMessage("GetExchangeConnectionMode");
            OBDELIXOlExchangeConnectionMode Mode = OBDELIXOlExchangeConnectionMode.olUnknown;
            object Session = null;

            try
            {
                // Paired with RemoveIndent in the finally, so the log indent stays balanced even
                // when a read throws.
                Log.AddIndent();

                Session = OutlookAppObj.GetType().InvokeMember("GetNamespace", System.Reflection.BindingFlags.GetProperty,
                    null, OutlookAppObj, new object[] { "MAPI" });
                if (Session != null)
                {
                    if (OutlookVersion == OBDELIXOutlookVersion.v2002)
                    {
                        bool Offline = Convert.ToBoolean(Session.GetType().InvokeMember("Offline", System.Reflection.BindingFlags.InvokeMethod,
                            null, Session, new object[] { }));
                        if (Offline)
                            Mode = OBDELIXOlExchangeConnectionMode.olOffline;
                        else Mode = OBDELIXOlExchangeConnectionMode.olOnline;
                    }
                    if (OutlookVersion >= OBDELIXOutlookVersion.v2003)
                    {
                        // An integer that matches none of the enum's members is kept as a number,
                        // and the ToString in the log line below then prints that number.
                        Mode = (OBDELIXOlExchangeConnectionMode)Session.GetType().InvokeMember("ExchangeConnectionMode", System.Reflection.BindingFlags.InvokeMethod,
                            null, Session, new object[] { });
                    }
                }
                Log.AddMessage("ExchangeConnectionMode = " + Mode.ToString());
            }
            catch (Exception e)
            {
                Log.AddWarning(e.Message);
                return Mode;
            }
            finally
            {
                // Runs on every exit, including the early return in the catch, so the session is
                // always released.
                Log.RemoveIndent();
                if (Session != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(Session);
                    Session = null;
                }
            }
            return Mode;

        }

        /// <summary>
        /// Asks the MAPI namespace for a default folder. The namespace is released in the finally
        /// even on success, while the folder itself is returned unreleased. Any failure gives null.
        /// </summary>
        internal static object GetDefaultFolder(object OutlookAppObj, OBDELIXOlDefaultFolders DefaultFolder)
        {
            object curFolderObj = null;

            object Session = null;

            try
            {
                Session = OutlookAppObj.GetType().InvokeMember("GetNamespace", System.Reflection.BindingFlags.GetProperty,
                    null, OutlookAppObj, new object[] { "MAPI" });
                if (Session == null) return null;

                curFolderObj = Session.GetType().InvokeMember("GetDefaultFolder", System.Reflection.BindingFlags.InvokeMethod,
                    null, Session, new object[] { DefaultFolder });
                return curFolderObj;

            }
            catch
            {
                return null;
            }
            finally
            {
                if (Session != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(Session);
                    Session = null;
                }
            }

        }

        /// <summary>
        /// Decides by recursion whether FolderObj is RootFolderObj or lies below it. Each level
        /// compares EntryIDs; on a mismatch it takes the parent through GetParentFolder and calls
        /// itself again. For root Outbox with ID A and folder Sub with ID C whose parent is Outbox,
        /// C differs from A, the parent is fetched, the names differ, and the recursive call finds
        /// A equal to A and returns true.
        /// </summary>
        internal static bool IsUnderFolder(object RootFolderObj, object FolderObj)
        {
            if (RootFolderObj == null || FolderObj == null)
                return false;

            string id1 = string.Empty;
            string id2 = string.Empty;
            string FolderName = String.Empty;
            string Name = String.Empty;

            try
            {
                id1 = Convert.ToString(FolderObj.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty,
                    null, FolderObj, new object[] { }));
                id2 = Convert.ToString(RootFolderObj.GetType().InvokeMember("EntryID", System.Reflection.BindingFlags.GetProperty,
                    null, RootFolderObj, new object[] { }));
                FolderName = Convert.ToString(FolderObj.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty,
                    null, FolderObj, null));
                Name = Convert.ToString(RootFolderObj.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty,
                    null, RootFolderObj, null));
            }
            catch
            {
                return false;
            }

            // An empty folder ID never counts as a match, so two folders without IDs are not taken
            // to be the same.
            if (id1 != String.Empty)
            {
                if (Globals.CompareOBDELIXStrings(id1, id2))
                {
                    return true;
                }
            }

            object parentFolderObj = null;

            try
            {
                try
                {
                    parentFolderObj = GetParentFolder(FolderObj);
                }
                catch
                {
                    return false;
                }

                // If the root's name equals this folder's name although their IDs differed above,
                // the climb stops with false instead of going higher.
                if (Name != String.Empty)
                {
                    if (Name == FolderName)
                    {
                        return false;
                    }
                }

                // A null parent, from the top of the tree or from a non-folder parent, makes the
                // recursive call return false at its first check. The parent fetched at this level
                // is released in the finally after the recursive call returns, so each level
                // releases the one reference it created.
                return IsUnderFolder(RootFolderObj, parentFolderObj);
            }
            finally
            {
                if (parentFolderObj != null)
                {
                    Marshal.ReleaseComObject(parentFolderObj);
                    parentFolderObj = null;
                }
            }


        }

        /// <summary>
        /// A thin guard around IsUnderFolder. OutlookAppObj is only checked for null, and the test
        /// itself uses the outbox folder passed in.
        /// </summary>
        internal static bool IsUnderOutbox(object OutlookAppObj, object FolderObj, object OutboxFolderObj)
        {
            Log.AddMessage("IsUnderOutbox");
            if (FolderObj == null || OutlookAppObj == null || OutboxFolderObj == null)
            {
                return false;
            }
            return IsUnderFolder(OutboxFolderObj, FolderObj);
        }

        /// <summary>
        /// The same guard as IsUnderOutbox, with the public-folders root given by the caller.
        /// </summary>
        internal static bool IsUnderPublicFolders(object OutlookAppObj, object FolderObj, object PublicFolderObj)
        {
            Log.AddMessage("IsUnderPublicFolders");
            if (FolderObj == null || OutlookAppObj == null || PublicFolderObj == null)
            {
                return false;
            }

            return IsUnderFolder(PublicFolderObj, FolderObj);
        }

        /// <summary>
        /// The inbox, outbox and all-public-folders getters share this shape: a null application
        /// gives null, and GetDefaultFolder already maps failures to null.
        /// </summary>
        internal static object GetInboxFolder(object OutlookAppObj)
        {
            if (OutlookAppObj == null) return null;

            try
            {
                return GetDefaultFolder(OutlookAppObj, OBDELIXOlDefaultFolders.olFolderInbox);
            }
            catch
            {
                return null;
            }
        }

        internal static object GetOutboxFolder(object OutlookAppObj)
        {
            if (OutlookAppObj == null) return null;

            try
            {
                return GetDefaultFolder(OutlookAppObj, OBDELIXOlDefaultFolders.olFolderOutbox);
            }
            catch
            {
                return null;
            }
        }

        internal static object GetPublicFoldersAllPublicFolders(object OutlookAppObj)
        {
            if (OutlookAppObj == null) return null;

            try
            {
                return GetDefaultFolder(OutlookAppObj, OBDELIXOlDefaultFolders.olPublicFoldersAllPublicFolders);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the parent of the all-public-folders folder, as filtered by the Class check in
        /// GetParentFolder. The intermediate folder is released in the finally. The result is null
        /// when either folder cannot be obtained.
        /// </summary>
        internal static object GetPublicFolders(object OutlookAppObj)
        {
            if (OutlookAppObj == null) return null;

            try
            {
                object PublicFolder = null;

                try
                {
                    PublicFolder = GetDefaultFolder(OutlookAppObj, OBDELIXOlDefaultFolders.olPublicFoldersAllPublicFolders);

                    if (PublicFolder == null) return null;

                    return GetParentFolder(PublicFolder);
                }
                finally
                {
                    if (PublicFolder != null)
                    {
                        Marshal.ReleaseComObject(PublicFolder);
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the folder's Items collection, or null for a null folder or a failed read.
        /// </summary>
        internal static object GetFolderItems(object FolderObj)
        {
            try
            {
                if (FolderObj == null) return null;

                return FolderObj.GetType().InvokeMember("Items", System.Reflection.BindingFlags.GetProperty,
                    null, FolderObj, new object[] { });
            }
            catch
            {
                return null;
            }
        }

        internal static object NewRefObj(object Obj)
        {
            if (Obj != null)
            {
                IntPtr unkPtr = Marshal.GetIUnknownForObject(Obj);

                Marshal.Release(unkPtr);

                return Marshal.GetObjectForIUnknown(unkPtr);
            }
            else return null;
        }

        /// <summary>
        /// Resolves a folder from its EntryID through the MAPI namespace's GetFolderFromID. The
        /// namespace is released in the inner finally. A null application, an ID that is not
        /// accepted, or any other failure gives null.
        /// </summary>
        internal static object FolderFromEntryID(object OutlookAppObj, string EntryID)
        {
            object Session = null;

            try
            {
                if (OutlookAppObj != null)
                {
                    Session = OutlookAppObj.GetType().InvokeMember("GetNamespace", System.Reflection.BindingFlags.GetProperty,
                        null, OutlookAppObj, new object[] { "MAPI" });
                    try
                    {
                        if (Session != null)
                        {
                            return Session.GetType().InvokeMember("GetFolderFromID", System.Reflection.BindingFlags.InvokeMethod,
                               null, Session, new object[] { EntryID });
                        }
                        else return null;
                    }
                    finally
                    {
                        if (Session != null)
                        {
                            Marshal.ReleaseComObject(Session);
                            Session = null;
                        }
                    }
                }
                else return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The version decides how the folder is shown: v2000 and v2002 assign CurrentFolder, v2003
        /// and later call SelectFolder, and a version that matches none of these does nothing.
        /// Errors go to ExceptionManager.ProcessError and are not rethrown.
        /// </summary>
        internal static void SetExplorerFolder(object ExplorerObj, object FolderObj, OBDELIXOutlookVersion OutlookVersion)
        {
            try
            {
                if (OutlookVersion == OBDELIXOutlookVersion.v2000)
                {
                    ExplorerObj.GetType().InvokeMember("CurrentFolder", System.Reflection.BindingFlags.SetProperty,
                       null, ExplorerObj, new object[] { FolderObj });
                }
                if (OutlookVersion == OBDELIXOutlookVersion.v2002)
                {
                    ExplorerObj.GetType().InvokeMember("CurrentFolder", System.Reflection.BindingFlags.SetProperty,
                       null, ExplorerObj, new object[] { FolderObj });
                }
                if (OutlookVersion >= OBDELIXOutlookVersion.v2003)
                {
                    ExplorerObj.GetType().InvokeMember("SelectFolder", System.Reflection.BindingFlags.InvokeMethod,
                       null, ExplorerObj, new object[] { FolderObj });
                }
            }
            catch (Exception e)
            {
                FenveRa.Extensions.ExceptionManager.ProcessError(e, null, "OutlookUtils.SetExplorerFolder");
            }
        }

        /// <summary>
        /// A failure is logged as suppressed, with its stack trace, and gives null, the same result
        /// as a null explorer.
        /// </summary>
        internal static object GetCurrentFolder(object ExplorerObj)
        {
            try
            {
                if (ExplorerObj != null)
                {
                    return ExplorerObj.GetType().InvokeMember("CurrentFolder", System.Reflection.BindingFlags.GetProperty,
                       null, ExplorerObj, new object[] { });
                }
                return null;
            }
            catch (Exception e)
            {
                Log.AddException("Suppressed exception (OutlookUtils.GetCurrentFolder):" + e.Message, e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// null for a null explorer or a failed read, and the failure is reported through
        /// ExceptionManager.ProcessError.
        /// </summary>
        internal static string GetExplorerCaption(object ExplorerObj)
        {
            try
            {
                if (ExplorerObj != null)
                {
                    return Convert.ToString(ExplorerObj.GetType().InvokeMember("Caption", System.Reflection.BindingFlags.GetProperty,
                       null, ExplorerObj, new object[] { }));
                }
                return null;
            }
            catch (Exception e)
            {
                FenveRa.Extensions.ExceptionManager.ProcessError(e, null, "OutlookUtils.GetExplorerCaption");
                return null;
            }
        }

        /// <summary>
        /// Returns an empty string when there is no current folder, but null when an exception
        /// reaches the catch, so callers can tell the two apart. The folder reference is released
        /// in the finally either way.
        /// </summary>
        internal static string GetEntryIDCurrentFolder(object ExplorerObj)
        {
            object CurFolderObj = null;
            try
            {
                CurFolderObj = GetCurrentFolder(ExplorerObj);
                if (CurFolderObj != null)
                    return GetFolderEntryID(CurFolderObj);
                else return String.Empty;

            }
            catch (Exception e)
            {
                FenveRa.Extensions.ExceptionManager.ProcessError(e, null, "OutlookUtils.GetEntryIDCurrentFolder");
                return null;
            }
            finally
            {
                if (CurFolderObj != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(CurFolderObj);
                }
            }
        }

        /// <summary>
        /// A cast in GetExchangeConnectionMode turns the integer the session reports into this
        /// type, so names match those integers only while the values stay as listed. olUnknown is
        /// the starting value there, and it remains the result when nothing could be read.
        /// </summary>
        [Flags]
        internal enum OBDELIXOlExchangeConnectionMode : int
        {
            olUnknown = 10000,
            olNoExchange = 0,
            olOffline = 100,
            olCachedOffline = 200,
            olDisconnected = 300,
            olCachedDisconnected = 400,
            olCachedConnectedHeaders = 500,
            olCachedConnectedDrizzle = 600,
            olCachedConnectedFull = 700,
            olOnline = 800,
        }

    }
}
