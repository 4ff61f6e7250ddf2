/*
 * Walks each top-level folder of the MAPI namespace through late-bound reflection calls to run
 * web-view-pane processing on it, and holds the switch tables that translate between explorer and
 * inspector layouts, drop regions, window layouts and item types. The folder walk sets
 * State.isProcessAllFolders only while it runs, releases every COM reference it obtains, and hands
 * any exception to ExceptionManager instead of rethrowing it. GetExplorerObdelixItemType and
 * GetExplorerObdelixLayout split one explorer layout into an item type and a window layout, and
 * GetExplorerLayout maps such a pair back. Some lookups throw on an unmapped value while others
 * return an Unknown member, so each caller must handle the behaviour of the method it uses.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;
using System.Resources;
using System.Reflection;
using FenveRa.Extensions;
namespace FenveRa
{
    public sealed partial class FenveRaManager : Component
    {
        /// <summary>
        /// Process all folders card for WebViewPanes
        /// </summary>
        internal void ProcessRootFoldersWebViewPane(Object ExplorerObj)
        {
            // When HasWebViewPane is false the method does nothing at all: nothing is logged, the
            // indent level is unchanged and the state flag is not touched.
            if (HasWebViewPane)
            {
                // The AddIndent below is undone by the RemoveIndent after the catch block, so the
                // indent level is restored whether the walk ends normally or lands in the catch.
                Log.AddMessage("ProcessRootFoldersWebViewPane");
                Log.AddIndent();
                try
                {
                    // These are declared outside the inner try so that its finally block can
                    // release whichever of them was obtained, even if a later InvokeMember call
                    // throws partway through.
                    Object NsmObj = null;
                    Object FldsObj = null;
                    try
                    {
                        // The flag is raised before the first COM call and cleared in the finally
                        // block, so it reads true only while this walk is running, and it is reset
                        // even when an exception escapes.
                        State.isProcessAllFolders = true;

                        // If OutlookApplication is null, nothing inside runs, but the finally
                        // block still clears the flag.
                        if (OutlookApplication != null)
                        {
                            // The namespace is requested with the "MAPI" argument by reflection on
                            // a plain Object reference, so no typed COM interface is involved
                            // anywhere in this walk.
                            NsmObj = OutlookApplication.GetType().InvokeMember("GetNamespace",
                                BindingFlags.GetProperty, null, OutlookApplication, new object[] { "MAPI" });

                            if (NsmObj != null)
                            {
                                // The namespace's Folders collection holds the root folders that
                                // the loop below visits one by one.
                                FldsObj = NsmObj.GetType().InvokeMember("Folders", BindingFlags.GetProperty,
                                    null, NsmObj, new Object[] { });
                                if (FldsObj != null)
                                {

                                    // Count comes back as an Object and is converted with
                                    // Convert.ToInt32. A count of zero means the loop body never
                                    // runs.
                                    Int32 ObjCount = Convert.ToInt32(FldsObj.GetType().InvokeMember("Count", BindingFlags.GetProperty,
                                        null, FldsObj, new Object[] { }));

                                    // The loop runs from 1 to Count inclusive, which matches a
                                    // 1-based COM collection. For example, a Count of 3 calls
                                    // Item(1), Item(2) and Item(3).
                                    for (Int32 i = 1; i <= ObjCount; i++)
                                    {
                                        // The reference is scoped to one pass of the loop and
                                        // released in the finally block below, so each root folder
                                        // is released before the next Item call, including when
                                        // processing it throws.
                                        Object Fld = null;
                                        try
                                        {
                                            // Item is called as a method with the loop index as
                                            // its only argument. An exception here or further down
                                            // leaves the loop and reaches the outer catch, so the
                                            // remaining folders are not visited.
                                            Fld = FldsObj.GetType().InvokeMember("Item",
                                                 BindingFlags.InvokeMethod, null, FldsObj,
                                                new Object[] { i });
                                            if (Fld != null)
                                            {
                                                // The folder name is logged before the comparison,
                                                // so skipped folders also appear in the log, one
                                                // indent level deeper than the method's own message.
                                                Log.AddMessage("NameSpace folder: " + OutlookUtils.GetFolderName(Fld));
                                                Log.AddIndent();
                                                // The folder is compared with PublicFoldersEntryID.
                                                // A match is only logged and skipped. Every other
                                                // root folder goes to ProcessFoldersWebViewPane
                                                // together with the same ExplorerObj.
                                                if (!OutlookUtils.CompareFolders(Fld, PublicFoldersEntryID))
                                                {
                                                    ProcessFoldersWebViewPane(ExplorerObj, Fld);
                                                }
                                                else
                                                {
                                                    Log.AddMessage("Skip Public Folders");
                                                }
                                                Log.RemoveIndent();
                                            }
                                        }
                                        finally
                                        {
                                            if (Fld != null)
                                            {
                                                // ReleaseComObject decrements the runtime callable
                                                // wrapper's reference count. Nulling the variable
                                                // afterwards stops any further use of the released
                                                // wrapper.
                                                Marshal.ReleaseComObject(Fld);
                                                Fld = null;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Cleanup runs in this order: the flag is cleared first, then the
                        // namespace and the folders collection are released. Each release is
                        // guarded against a null reference that was never obtained.
                        State.isProcessAllFolders = false;
                        if (NsmObj != null)
                        {
                            Marshal.ReleaseComObject(NsmObj);
                            NsmObj = null;
                        }
                        if (FldsObj != null)
                        {
                            Marshal.ReleaseComObject(FldsObj);
                            FldsObj = null;
                        }
                    }
                }
                catch (System.Exception Exc)
                {
                    // The context string is built by reflection from the runtime type name and the
                    // current method name, for example
                    // "FenveRaManager.ProcessRootFoldersWebViewPane". The error is not rethrown,
                    // so the caller sees a normal return.
                    ExceptionManager.ProcessError(Exc, this, this.GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
                Log.RemoveIndent();
            }
        }

        #region Form - Creation - Subs and Functions

        /// <summary>
        /// Creates a form by class name from the calling assembly. Returns null when the item or
        /// assembly is missing, when no instance is created, or when the created object is not an
        /// OBDELIXOlForm. Callers must handle null rather than expect an exception for those cases.
        /// </summary>
        private OBDELIXOlForm CreateForm(OBDELIXOlFormsCollectionItem Item)
        {
            OBDELIXOlForm ReturnValue = null;

            if (Item == null)
                return null;

            if (CallingAssembly == null)
                return null;

            Object Obj = null;

            // Assembly.CreateInstance treats the name as a full type name, matches it
            // case-sensitively and calls the public parameterless constructor. An exception thrown
            // by that constructor propagates to the caller, wrapped in a
            // TargetInvocationException.
            Obj = CallingAssembly.CreateInstance(Item.AssemblyFormClassName);
            if (Obj == null)
                return ReturnValue;

            // The type test comes before the cast, so an object of an unrelated class gives null
            // rather than an InvalidCastException.
            if (Obj is OBDELIXOlForm)
            {
                return (OBDELIXOlForm)Obj;
            }
            else
            {
                return null;
            }
        }

        private OBDELIXOlForm CreateExplorerForm(OBDELIXOlFormsCollectionItem Item, Object ExplorerObj, Object FolderObj)
        {
            return null;
        }

        private OBDELIXOlForm CreateReadingPaneForm(OBDELIXOlFormsCollectionItem Item, Object ExplorerObj, Object FolderObj)
        {
            return null;
        }

        private OBDELIXOlForm CreateInspectorForm(OBDELIXOlFormsCollectionItem Item, Object InspectorObj, IntPtr InspectorWindowHandle)
        {
            return null;
        }

        private OBDELIXOlForm GetExplorerForm(OBDELIXOlFormsCollectionItem Item, Object ExplorerObj, Object FolderObj)
        {
            return null;
        }

        private OBDELIXOlForm GetInspectorForm(IntPtr InspectorWindowHandle)
        {
            return null;
        }
        #endregion //Form - Creation - Subs and Functions

        #region Type Conversions - Subs and Functions

        // The ObdelixItemType of an inspector
        internal ObdelixItemType GetInspectorObdelixItemType(OBDELIXOlInspectorItemTypes InspectorItemType, OBDELIXOlMailPostInspectorType MailPostInspectorType)
        {
            // Only the mail and post cases look at MailPostInspectorType. Every other inspector
            // item type maps straight to one ObdelixItemType, and several meeting and task
            // variants fold into one shared value.
            switch (InspectorItemType)
            {
                // A recipient item gets the generic default inspector type rather than a dedicated
                // one.
                case OBDELIXOlInspectorItemTypes.olRecipient:
                    return ObdelixItemType.OlDefaultInspector;

                case OBDELIXOlInspectorItemTypes.olAppointment:
                    return ObdelixItemType.OlAppointmentInspector;

                case OBDELIXOlInspectorItemTypes.olMeetingRequest:
                case OBDELIXOlInspectorItemTypes.olMeetingCancellation:
                case OBDELIXOlInspectorItemTypes.olMeetingResponseNegative:
                case OBDELIXOlInspectorItemTypes.olMeetingResponsePositive:
                case OBDELIXOlInspectorItemTypes.olMeetingResponseTentative:
                    return ObdelixItemType.OlMeetingInspector;

                case OBDELIXOlInspectorItemTypes.olContact:
                    return ObdelixItemType.OlContactInspector;

                case OBDELIXOlInspectorItemTypes.olJournal:
                    return ObdelixItemType.OlJournalInspector;

                case OBDELIXOlInspectorItemTypes.olMail:
                case OBDELIXOlInspectorItemTypes.olPost:
                    // For example, olPost with WordEditor gives OlWordMailInspector, and olMail
                    // with Standard gives OlMailInspector. Any other editor value falls back to
                    // OlDefaultInspector without being logged.
                    switch (MailPostInspectorType)
                    {
                        case OBDELIXOlMailPostInspectorType.Standard:
                            return ObdelixItemType.OlMailInspector;

                        case OBDELIXOlMailPostInspectorType.WordEditor:
                            return ObdelixItemType.OlWordMailInspector;

                        default:
                            return ObdelixItemType.OlDefaultInspector;
                    }

                case OBDELIXOlInspectorItemTypes.olTask:
                case OBDELIXOlInspectorItemTypes.olTaskRequest:
                case OBDELIXOlInspectorItemTypes.olTaskRequestUpdate:
                case OBDELIXOlInspectorItemTypes.olTaskRequestAccept:
                case OBDELIXOlInspectorItemTypes.olTaskRequestDecline:
                    return ObdelixItemType.OlTaskInspector;

                case OBDELIXOlInspectorItemTypes.olDistributionList:
                    return ObdelixItemType.OlDistributionListInspector;

                case OBDELIXOlInspectorItemTypes.olReport:
                    return ObdelixItemType.OlReportInspector;

                case OBDELIXOlInspectorItemTypes.olSharing:
                    return ObdelixItemType.OlSharingInspector;

                case OBDELIXOlInspectorItemTypes.olMobile:
                    return ObdelixItemType.OlMobileInspector;

                // An unmapped inspector item type does not throw. It is logged as a warning that
                // names the input value, and OlUnknown is returned, so callers must check for
                // OlUnknown.
                default:
                    Log.AddWarning("GetInspectorObdelixItemType : " + InspectorItemType + " - " + ObdelixItemType.OlUnknown);
                    return ObdelixItemType.OlUnknown;
            }
        }

        // The OBDELIXWindowLayout of an explorer folder (Ex. GetExplorerObdelixLayout)
        internal OBDELIXWindowLayout GetExplorerObdelixLayout(OBDELIXOlFormsCollectionItem Item, ObdelixItemType ItemType)
        {
            // Item.ExplorerLayout is compared by its integer value against the
            // OBDELIXOlExplorerLayout members. Item must not be null, because it is dereferenced
            // before any case is checked.
            switch ((int)Item.ExplorerLayout)
            {
                // Subpane, reading-pane and special pane layouts are grouped by screen edge, so a
                // subpane and a reading pane on the same side share one window layout.
                case (int)OBDELIXOlExplorerLayout.TopSubpane:
                case (int)OBDELIXOlExplorerLayout.TopReadingPane:
                    return OBDELIXWindowLayout.Top;

                case (int)OBDELIXOlExplorerLayout.BottomSubpane:
                case (int)OBDELIXOlExplorerLayout.BottomReadingPane:
                case (int)OBDELIXOlExplorerLayout.BottomNavigationPane:
                case (int)OBDELIXOlExplorerLayout.BottomTodoBar:
                    return OBDELIXWindowLayout.Bottom;

                case (int)OBDELIXOlExplorerLayout.RightSubpane:
                case (int)OBDELIXOlExplorerLayout.RightReadingPane:
                // Ol10651066 is listed here and maps to Right, the same as the right-hand subpane
                // and reading pane.
                case (int)OBDELIXOlExplorerLayout.Ol10651066:
                    return OBDELIXWindowLayout.Right;

                case (int)OBDELIXOlExplorerLayout.LeftSubpane:
                case (int)OBDELIXOlExplorerLayout.LeftReadingPane:
                    return OBDELIXWindowLayout.Left;

                // Folder view, the centred reading pane and the web view pane all fill the client
                // area.
                case (int)OBDELIXOlExplorerLayout.FolderView:
                case (int)OBDELIXOlExplorerLayout.ReadingPane:
                case (int)OBDELIXOlExplorerLayout.WebViewPane:
                    return OBDELIXWindowLayout.Client;

                // This is the only case that reads ItemType. For OlReadingPane it gives Left, and
                // for any other item type it gives Right. For example, a layout of OlReadingPane
                // with item type OlMail resolves to Right.
                case (int)OBDELIXOlExplorerLayout.OlReadingPane:
                    if (ItemType == ObdelixItemType.OlReadingPane)
                    {
                        return OBDELIXWindowLayout.Left;
                    }
                    else
                    {
                        return OBDELIXWindowLayout.Right;
                    }

                case (int)OBDELIXOlExplorerLayout.Ol1067:
                    return OBDELIXWindowLayout.Right;

                // Each Dock layout maps to the Dock window layout of the same side, never to the
                // plain edge values such as Top, which keeps the docked task-pane regions separate
                // from the subpane regions.
                case (int)OBDELIXOlExplorerLayout.DockTop:
                    return OBDELIXWindowLayout.DockTop;

                case (int)OBDELIXOlExplorerLayout.DockBottom:
                    return OBDELIXWindowLayout.DockBottom;

                case (int)OBDELIXOlExplorerLayout.DockRight:
                    return OBDELIXWindowLayout.DockRight;

                case (int)OBDELIXOlExplorerLayout.DockLeft:
                    return OBDELIXWindowLayout.DockLeft;

                // Unlike the item-type lookups, an unmapped layout throws here. Any value added to
                // OBDELIXOlExplorerLayout needs a case in this switch.
                default:
                    throw new Exception("GetExplorerObdelixLayout: The ExplorerLayout is not found.");
            }
        }
        
        // The OBDELIXWindowLayout of an explorer folder (Ex. GetExplorerObdelixLayout)
        internal OBDELIXWindowLayout GetExplorerObdelixLayout(OBDELIXOlExplorerAllowedDropRegions ExplorerAllowedDropRegion)
        {
            // The grouping matches the layout overload, but this switch lists only the edge,
            // client and dock regions. Any other value throws, including
            // OBDELIXOlExplorerAllowedDropRegions.Unknown. For example, WebViewPane passed through
            // ConvertLayoutToAllowedDropRegion becomes Unknown, and feeding that value here
            // throws.
            switch (ExplorerAllowedDropRegion)
            {
                case OBDELIXOlExplorerAllowedDropRegions.TopSubpane:
                case OBDELIXOlExplorerAllowedDropRegions.TopReadingPane:
                    return OBDELIXWindowLayout.Top;

                case OBDELIXOlExplorerAllowedDropRegions.BottomSubpane:
                case OBDELIXOlExplorerAllowedDropRegions.BottomReadingPane:
                case OBDELIXOlExplorerAllowedDropRegions.BottomNavigationPane:
                case OBDELIXOlExplorerAllowedDropRegions.BottomTodoBar:
                    return OBDELIXWindowLayout.Bottom;

                case OBDELIXOlExplorerAllowedDropRegions.RightSubpane:
                case OBDELIXOlExplorerAllowedDropRegions.RightReadingPane:
                    return OBDELIXWindowLayout.Right;

                case OBDELIXOlExplorerAllowedDropRegions.LeftSubpane:
                case OBDELIXOlExplorerAllowedDropRegions.LeftReadingPane:
                    return OBDELIXWindowLayout.Left;

                case OBDELIXOlExplorerAllowedDropRegions.FolderView:
                case OBDELIXOlExplorerAllowedDropRegions.ReadingPane:
                    return OBDELIXWindowLayout.Client;

                case OBDELIXOlExplorerAllowedDropRegions.DockTop:
                    return OBDELIXWindowLayout.DockTop;

                case OBDELIXOlExplorerAllowedDropRegions.DockBottom:
                    return OBDELIXWindowLayout.DockBottom;

                case OBDELIXOlExplorerAllowedDropRegions.DockRight:
                    return OBDELIXWindowLayout.DockRight;

                case OBDELIXOlExplorerAllowedDropRegions.DockLeft:
                    return OBDELIXWindowLayout.DockLeft;

                default:
                    throw new Exception("GetExplorerObdelixLayout: The ExplorerLayout is not found.");
            }
        }

        // The OBDELIXWindowLayout of an inspector folder (Ex. GetInspectorObdelixLayout)
        internal OBDELIXWindowLayout GetInspectorObdelixLayout(OBDELIXOlInspectorAllowedDropRegions InspectorAllowedDropRegion)
        {
            // Inspectors have only four subpane edges plus the whole inspector region, which
            // becomes Client. Any other drop region throws, with no logging beforehand.
            switch (InspectorAllowedDropRegion)
            {
                case OBDELIXOlInspectorAllowedDropRegions.TopSubpane:
                    return OBDELIXWindowLayout.Top;

                case OBDELIXOlInspectorAllowedDropRegions.BottomSubpane:
                    return OBDELIXWindowLayout.Bottom;

                case OBDELIXOlInspectorAllowedDropRegions.RightSubpane:
                    return OBDELIXWindowLayout.Right;

                case OBDELIXOlInspectorAllowedDropRegions.LeftSubpane:
                    return OBDELIXWindowLayout.Left;

                case OBDELIXOlInspectorAllowedDropRegions.InspectorRegion:
                    return OBDELIXWindowLayout.Client;

                default:
                    throw new Exception("GetInspectorObdelixLayout: The InspectorObdelixLayout is not found.");
            }
        }
        
                // The ObdelixItemType of an explorer folder (Ex. GetExplorerObdelixItemType)
        internal ObdelixItemType GetExplorerObdelixItemType(OBDELIXOlExplorerLayout ExplorerLayout, OBDELIXOlExplorerArguments ExplorerArgs)
        {
            // The result starts as OlUnknown, and the outer switch has no default case, so a
            // layout without a case returns OlUnknown silently instead of throwing or logging.
            ObdelixItemType ReturnValue = ObdelixItemType.OlUnknown;
            switch ((int)ExplorerLayout)
            {
                // The four subpane layouts and folder view take their item type from
                // ExplorerArgs.ExplorerItemType, not from the layout itself.
                case (int)OBDELIXOlExplorerLayout.TopSubpane:
                case (int)OBDELIXOlExplorerLayout.BottomSubpane:
                case (int)OBDELIXOlExplorerLayout.RightSubpane:
                case (int)OBDELIXOlExplorerLayout.LeftSubpane:
                case (int)OBDELIXOlExplorerLayout.FolderView:
                    switch (ExplorerArgs.ExplorerItemType)
                    {
                        case OBDELIXOlExplorerItemTypes.olMailItem:
                            ReturnValue = ObdelixItemType.OlMail;
                            break;

                        case OBDELIXOlExplorerItemTypes.olAppointmentItem:
                            ReturnValue = ObdelixItemType.OlAppointment;
                            break;

                        case OBDELIXOlExplorerItemTypes.olContactItem:
                            ReturnValue = ObdelixItemType.OlContact;
                            break;

                        case OBDELIXOlExplorerItemTypes.olTaskItem:
                            ReturnValue = ObdelixItemType.OlTask;
                            break;

                        case OBDELIXOlExplorerItemTypes.olJournalItem:
                            ReturnValue = ObdelixItemType.OlJournal;
                            break;

                        case OBDELIXOlExplorerItemTypes.olNoteItem:
                            ReturnValue = ObdelixItemType.OlNote;
                            break;

                        // Distribution-list and post folders are both reported as OlMail, the same
                        // as mail folders.
                        case OBDELIXOlExplorerItemTypes.olDistributionListItem:
                            ReturnValue = ObdelixItemType.OlMail;
                            break;

                        case OBDELIXOlExplorerItemTypes.olPostItem:
                            ReturnValue = ObdelixItemType.OlMail;
                            break;

                        // An unmapped explorer item type is logged as an ordinary message, not a
                        // warning, and the result stays OlUnknown.
                        default:
                            Log.AddMessage("GetExplorerObdelixItemType: The ExplorerLayout is not found. See ExplorerItemTypes (" + ExplorerArgs.ExplorerItemType + ")");
                            break;
                    }
                    break;

                case (int)OBDELIXOlExplorerLayout.WebViewPane:
                    ReturnValue = ObdelixItemType.OlWebViewPane;
                    break;

                case (int)OBDELIXOlExplorerLayout.BottomNavigationPane:
                    // For v2000 and v2002 the bottom navigation area is reported as OlFolderList,
                    // and for v2003 or later as OlNavigationPane. Any other OutlookVersion value
                    // leaves the result as OlUnknown.
                    if (OutlookVersion == OBDELIXOutlookVersion.v2000 || OutlookVersion == OBDELIXOutlookVersion.v2002)
                    {
                        ReturnValue = ObdelixItemType.OlFolderList;
                    }
                    else if (OutlookVersion >= OBDELIXOutlookVersion.v2003)
                    {
                        ReturnValue = ObdelixItemType.OlNavigationPane;
                    }
                    break;

                case (int)OBDELIXOlExplorerLayout.BottomTodoBar:
                    ReturnValue = ObdelixItemType.OlTodoBar;
                    break;

                case (int)OBDELIXOlExplorerLayout.TopReadingPane:
                case (int)OBDELIXOlExplorerLayout.BottomReadingPane:
                case (int)OBDELIXOlExplorerLayout.LeftReadingPane:
                case (int)OBDELIXOlExplorerLayout.RightReadingPane:
                case (int)OBDELIXOlExplorerLayout.ReadingPane:
                    ReturnValue = ObdelixItemType.OlReadingPane;
                    break;

                case (int)OBDELIXOlExplorerLayout.Ol10651066:
                    ReturnValue = ObdelixItemType.Ol10651066;
                    break;

                // ReadingPaneLayout decides this case. Right gives OlReadingPane, and any other
                // value gives Ol10651066. For example, a layout of OlReadingPane with
                // ReadingPaneLayout Right yields OlReadingPane, and GetExplorerObdelixLayout then
                // places that item type at Left.
                case (int)OBDELIXOlExplorerLayout.OlReadingPane:
                    if (ExplorerArgs.ReadingPaneLayout == OBDELIXOlReadingPaneLayout.Right)
                    {
                        ReturnValue = ObdelixItemType.OlReadingPane;
                    }
                    else
                    {
                        ReturnValue = ObdelixItemType.Ol10651066;
                    }
                    break;

                // All four Dock layouts yield one shared item type. The docking side is kept only
                // in the window layout that GetExplorerObdelixLayout returns for them.
                case (int)OBDELIXOlExplorerLayout.DockTop:
                case (int)OBDELIXOlExplorerLayout.DockBottom:
                case (int)OBDELIXOlExplorerLayout.DockRight:
                case (int)OBDELIXOlExplorerLayout.DockLeft:
                    ReturnValue = ObdelixItemType.OfficeTaskPane;
                    break;

                // Only ReadingPaneLayout Bottom gives Ol1067. Any other value gives Ol10651066, so
                // two different layouts can produce that same item type.
                case (int)OBDELIXOlExplorerLayout.Ol1067:
                    if (ExplorerArgs.ReadingPaneLayout == OBDELIXOlReadingPaneLayout.Bottom)
                    {
                        ReturnValue = ObdelixItemType.Ol1067;
                    }
                    else
                    {
                        ReturnValue = ObdelixItemType.Ol10651066;
                    }
                    break;
            }

            return ReturnValue;
        }

        // The OBDELIXOlExplorerLayout of an explorer folder (Ex. GetExplorerLayout)
        internal OBDELIXOlExplorerLayout GetExplorerLayout(ObdelixItemType ItemType, OBDELIXWindowLayout WindowLayout)
        {
            // Inverse of GetExplorerObdelixItemType plus GetExplorerObdelixLayout. It returns Unknown for
            // pairs with no explorer region, and for item types not listed, instead of throwing.
            switch (ItemType)
            {
                // Both the folder list and the navigation pane map Bottom back to
                // BottomNavigationPane. For the folder list every other listed window layout gives
                // Unknown explicitly, and unlisted ones break to the final return.
                case ObdelixItemType.OlFolderList:
                    switch (WindowLayout)
                    {
                        case OBDELIXWindowLayout.Bottom:
                            return OBDELIXOlExplorerLayout.BottomNavigationPane;

                        case OBDELIXWindowLayout.Left:
                            return OBDELIXOlExplorerLayout.Unknown;

                        case OBDELIXWindowLayout.Right:
                            return OBDELIXOlExplorerLayout.Unknown;

                        case OBDELIXWindowLayout.Top:
                            return OBDELIXOlExplorerLayout.Unknown;

                        case OBDELIXWindowLayout.Client:
                            return OBDELIXOlExplorerLayout.Unknown;
                    }
                    break;
                
                // Every branch for OlOutlookBar gives Unknown, whether explicitly here or through
                // the break to the final return, so this item type never yields an explorer
                // region.
                case ObdelixItemType.OlOutlookBar:
                    switch (WindowLayout)
                    {
                        case OBDELIXWindowLayout.Bottom:
                            return OBDELIXOlExplorerLayout.Unknown;

                        case OBDELIXWindowLayout.Left:
                            return OBDELIXOlExplorerLayout.Unknown;

                        case OBDELIXWindowLayout.Right:
                            return OBDELIXOlExplorerLayout.Unknown;

                        case OBDELIXWindowLayout.Top:
                            return OBDELIXOlExplorerLayout.Unknown;

                        case OBDELIXWindowLayout.Client:
                            return OBDELIXOlExplorerLayout.Unknown;
                    }
                    break;
                
                // Only Bottom yields a region for the navigation pane. Client is listed
                // explicitly, and all other window layouts reach Unknown through the break.
                case ObdelixItemType.OlNavigationPane:
                    switch (WindowLayout)
                    {
                        case OBDELIXWindowLayout.Bottom:
                            return OBDELIXOlExplorerLayout.BottomNavigationPane;
                        case OBDELIXWindowLayout.Client:
                            return OBDELIXOlExplorerLayout.Unknown;
                    }
                    break;
                
                case ObdelixItemType.OlTodoBar:
                    switch (WindowLayout)
                    {
                        case OBDELIXWindowLayout.Bottom:
                            return OBDELIXOlExplorerLayout.BottomTodoBar;

                        case OBDELIXWindowLayout.Left:
                            return OBDELIXOlExplorerLayout.Unknown;

                        case OBDELIXWindowLayout.Right:
                            return OBDELIXOlExplorerLayout.Unknown;

                        case OBDELIXWindowLayout.Top:
                            return OBDELIXOlExplorerLayout.Unknown;

                        case OBDELIXWindowLayout.Client:
                            return OBDELIXOlExplorerLayout.Unknown;
                    }
                    break;
                
                // Each folder content type shares the same five subpane mappings, and Client
                // becomes FolderView. Dock window layouts are not listed, so for these item types
                // they break to Unknown.
                case ObdelixItemType.OlMail:
                case ObdelixItemType.OlAppointment:
                case ObdelixItemType.OlContact:
                case ObdelixItemType.OlJournal:
                case ObdelixItemType.OlNote:
                case ObdelixItemType.OlTask:
                    switch (WindowLayout)
                    {
                        case OBDELIXWindowLayout.Bottom:
                            return OBDELIXOlExplorerLayout.BottomSubpane;

                        case OBDELIXWindowLayout.Left:
                            return OBDELIXOlExplorerLayout.LeftSubpane;

                        case OBDELIXWindowLayout.Right:
                            return OBDELIXOlExplorerLayout.RightSubpane;

                        case OBDELIXWindowLayout.Top:
                            return OBDELIXOlExplorerLayout.TopSubpane;

                        case OBDELIXWindowLayout.Client:
                            return OBDELIXOlExplorerLayout.FolderView;
                    }
                    break;

                // Here Client maps to ReadingPane. For example, the pair (OlReadingPane, Left)
                // maps back to LeftReadingPane even when it came from the OlReadingPane layout, so
                // a round trip does not always return the starting layout.
                case ObdelixItemType.OlReadingPane:
                    switch (WindowLayout)
                    {
                        case OBDELIXWindowLayout.Bottom:
                            return OBDELIXOlExplorerLayout.BottomReadingPane;

                        case OBDELIXWindowLayout.Left:
                            return OBDELIXOlExplorerLayout.LeftReadingPane;

                        case OBDELIXWindowLayout.Right:
                            return OBDELIXOlExplorerLayout.RightReadingPane;

                        case OBDELIXWindowLayout.Top:
                            return OBDELIXOlExplorerLayout.TopReadingPane;

                        case OBDELIXWindowLayout.Client:
                            return OBDELIXOlExplorerLayout.ReadingPane;
                    }
                    break;
                
                // Only the four Dock window layouts yield a region for the task pane. Plain edges
                // such as Top go through the default case to Unknown.
                case ObdelixItemType.OfficeTaskPane:
                    switch (WindowLayout)
                    {
                        case OBDELIXWindowLayout.DockBottom:
                            return OBDELIXOlExplorerLayout.DockBottom;

                        case OBDELIXWindowLayout.DockLeft:
                            return OBDELIXOlExplorerLayout.DockLeft;

                        case OBDELIXWindowLayout.DockRight:
                            return OBDELIXOlExplorerLayout.DockRight;

                        case OBDELIXWindowLayout.DockTop:
                            return OBDELIXOlExplorerLayout.DockTop;

                        default:
                            return OBDELIXOlExplorerLayout.Unknown;
                    }
            }

            // This line is reached by the break of a nested switch and by item types with no case,
            // such as OlWebViewPane, Ol10651066, Ol1067 and OlUnknown.
            return OBDELIXOlExplorerLayout.Unknown;
        }

        // The OBDELIXOlInspectorLayout of an explorer folder (Ex. GetInspectorLayout)
        internal OBDELIXOlInspectorLayout GetInspectorLayout(ObdelixItemType ItemType, OBDELIXWindowLayout WindowLayout)
        {
            // The exception here depends on the item type, not the window layout. An explorer item
            // type or OlUnknown throws, while an inspector item type paired with an unlisted
            // window layout, such as a Dock value, returns Unknown from the final line.
            switch (ItemType)
            {
                case ObdelixItemType.OlMailInspector:
                case ObdelixItemType.OlWordMailInspector:
                case ObdelixItemType.OlAppointmentInspector:
                case ObdelixItemType.OlTaskInspector:
                case ObdelixItemType.OlContactInspector:
                case ObdelixItemType.OlJournalInspector:
                case ObdelixItemType.OlReportInspector:
                case ObdelixItemType.OlMeetingInspector:
                case ObdelixItemType.OlDistributionListInspector:
                case ObdelixItemType.OlSharingInspector:
                case ObdelixItemType.OlMobileInspector:
                case ObdelixItemType.OlDefaultInspector:
                    switch (WindowLayout)
                    {
                        case OBDELIXWindowLayout.Bottom:
                            return OBDELIXOlInspectorLayout.BottomSubpane;

                        case OBDELIXWindowLayout.Left:
                            return OBDELIXOlInspectorLayout.LeftSubpane;

                        case OBDELIXWindowLayout.Right:
                            return OBDELIXOlInspectorLayout.RightSubpane;

                        case OBDELIXWindowLayout.Top:
                            return OBDELIXOlInspectorLayout.TopSubpane;

                        // Client maps to the whole inspector region, which mirrors the
                        // InspectorRegion case in GetInspectorObdelixLayout.
                        case OBDELIXWindowLayout.Client:
                            return OBDELIXOlInspectorLayout.InspectorRegion;
                    }
                    break;

                default:
                    throw new Exception("GetInspectorLayout: The InspectorLayout is not found.");
            }
            return OBDELIXOlInspectorLayout.Unknown;
        }
        #endregion // Type Conversions - Subs and Functions

        #region Converting Functions

        /// <summary>
        /// The method is static and reads no instance state. Each edge, client and dock layout maps
        /// to the drop region of the same name, so the result can go straight into the drop-region
        /// overload of GetExplorerObdelixLayout. This method never throws.
        /// </summary>
        internal static OBDELIXOlExplorerAllowedDropRegions ConvertLayoutToAllowedDropRegion(OBDELIXOlExplorerLayout Layout)
        {
            switch (Layout)
            {
                case OBDELIXOlExplorerLayout.BottomNavigationPane:
                    return OBDELIXOlExplorerAllowedDropRegions.BottomNavigationPane;
                case OBDELIXOlExplorerLayout.BottomReadingPane:
                    return OBDELIXOlExplorerAllowedDropRegions.BottomReadingPane;
                case OBDELIXOlExplorerLayout.BottomSubpane:
                    return OBDELIXOlExplorerAllowedDropRegions.BottomSubpane;
                case OBDELIXOlExplorerLayout.BottomTodoBar:
                    return OBDELIXOlExplorerAllowedDropRegions.BottomTodoBar;
                case OBDELIXOlExplorerLayout.FolderView:
                    return OBDELIXOlExplorerAllowedDropRegions.FolderView;
                case OBDELIXOlExplorerLayout.LeftReadingPane:
                    return OBDELIXOlExplorerAllowedDropRegions.LeftReadingPane;
                case OBDELIXOlExplorerLayout.LeftSubpane:
                    return OBDELIXOlExplorerAllowedDropRegions.LeftSubpane;
                case OBDELIXOlExplorerLayout.ReadingPane:
                    return OBDELIXOlExplorerAllowedDropRegions.ReadingPane;
                case OBDELIXOlExplorerLayout.RightReadingPane:
                    return OBDELIXOlExplorerAllowedDropRegions.RightReadingPane;
                case OBDELIXOlExplorerLayout.RightSubpane:
                    return OBDELIXOlExplorerAllowedDropRegions.RightSubpane;
                case OBDELIXOlExplorerLayout.TopReadingPane:
                    return OBDELIXOlExplorerAllowedDropRegions.TopReadingPane;
                case OBDELIXOlExplorerLayout.TopSubpane:
                    return OBDELIXOlExplorerAllowedDropRegions.TopSubpane;
                case OBDELIXOlExplorerLayout.Unknown:
                    return OBDELIXOlExplorerAllowedDropRegions.Unknown;
                // The web view pane has no drop region, so it is reported as Unknown, the same as
                // Unknown itself.
                case OBDELIXOlExplorerLayout.WebViewPane:
                    return OBDELIXOlExplorerAllowedDropRegions.Unknown;
                case OBDELIXOlExplorerLayout.DockTop:
                    return OBDELIXOlExplorerAllowedDropRegions.DockTop;
                case OBDELIXOlExplorerLayout.DockBottom:
                    return OBDELIXOlExplorerAllowedDropRegions.DockBottom;
                case OBDELIXOlExplorerLayout.DockRight:
                    return OBDELIXOlExplorerAllowedDropRegions.DockRight;
                case OBDELIXOlExplorerLayout.DockLeft:
                    return OBDELIXOlExplorerAllowedDropRegions.DockLeft;
                // Layouts without a case here, such as OlReadingPane, Ol10651066 and Ol1067, also
                // become Unknown rather than throwing.
                default:
                    return OBDELIXOlExplorerAllowedDropRegions.Unknown;
            }
        }

        #endregion // Converting Functions

    }
}
