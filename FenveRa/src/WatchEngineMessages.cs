/*
 * Keeps named window messages as static WinAPIMessage fields, one per notification, each built
 * from its own fixed name string. The fields are initialized once, when the class is first used,
 * and all code refers to these same instances through the fields.
 */
using FenveRa.Extensions;

namespace FenveRa
{
    internal class WatchEngineMessages
    {
        /// <summary>
        /// Every name in this list is distinct, so no two fields are built from the same string; a
        /// new message needs its own field with a new name.
        /// </summary>
        public static WinAPIMessage msgTest = new WinAPIMessage("WM_OBDELIX_TEST");
        public static WinAPIMessage msgSearchWindowEngineHide = new WinAPIMessage("WM_OBDELIX_SEARCH_WINDOW_ENGINE_HIDE");
        public static WinAPIMessage msgSearchWindowEngineShow = new WinAPIMessage("WM_OBDELIX_SEARCH_WINDOW_ENGINE_SHOW");
        public static WinAPIMessage msgDeleteEmulateWindow = new WinAPIMessage("WM_ADXDELETEEMULATEWINDOW");
        public static WinAPIMessage msgWindowEngineHide = new WinAPIMessage("WM_OBDELIX_WINDOW_ENGINE_HIDE");
        public static WinAPIMessage msgWordEditorHide = new WinAPIMessage("WM_OBDELIX_WORDEDITOR_HIDE");
        public static WinAPIMessage msgRemoveControlledResizeWindow = new WinAPIMessage("WM_REMOVECONTROLLEDRESIZEWINDOW");
        public static WinAPIMessage msgShowChildWindowMessage = new WinAPIMessage("WM_NET_ShowChildWindowMessage");
        public static WinAPIMessage msgNeedRefreshFoldersMessage = new WinAPIMessage("WM_OBDELIX_NeedRefreshFoldersMessage");
        public static WinAPIMessage msgCloseServiceFormForNotWordInspector = new WinAPIMessage("WM_OBDELIX_CLOSE_SERVICE_FORM_FOR_NOT_WORD_INSPECTOR");
        public static WinAPIMessage msgCloseSuperGridServiceForm = new WinAPIMessage("WM_OBDELIX_CLOSE_SUPERGRID_SERVICE_FORM");
        public static WinAPIMessage msgCloseReadingPaneServiceForm = new WinAPIMessage("WM_OBDELIX_CLOSE_READINGPANE_SERVICE_FORM");
        public static WinAPIMessage msgInformToShowDockLayout = new WinAPIMessage("WM_INFORMTOSHOWDOCKLAYOUT");
        public static WinAPIMessage msgAddSearchEngine = new WinAPIMessage("WM_OBDELIX_ADDSEARCHENGINE");
    }
}
