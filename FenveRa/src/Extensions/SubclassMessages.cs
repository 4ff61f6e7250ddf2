namespace FenveRa.Extensions
{
    /// <summary>
    /// Messages of the subclassed host windows and the forms. Each registered name gives the same
    /// id in every process; the standard ones keep their fixed ids.
    /// </summary>
    internal class SubclassMessages
    {
        public const int resOk = 77;

        public static WinAPIMessage WM_SETREDRAW = new WinAPIMessage("WM_SETREDRAW", 0x000B);
        public static WinAPIMessage WM_ERASEBKGND = new WinAPIMessage("WM_ERASEBKGND", 0x0014);
        public static WinAPIMessage WM_SYSCOLORCHANGE = new WinAPIMessage("WM_SYSCOLORCHANGE", 0x0015);
        public static WinAPIMessage WM_THEMECHANGED = new WinAPIMessage("WM_THEMECHANGED", 0x031A);
        public static WinAPIMessage msgMSOBroadcastChange = new WinAPIMessage("MSOBroadcastChange");
        public static WinAPIMessage msgAddForm = new WinAPIMessage("WM_OBDELIX_AddForm");
        public static WinAPIMessage msgCTPVisibleChanged = new WinAPIMessage("WM_OBDELIX_CTPVisibleChanged");
        public static WinAPIMessage msgContainerHideFloating = new WinAPIMessage("WM_OBDELIX_ContainerHideFloating");
        public static WinAPIMessage msgContainerRefresh = new WinAPIMessage("WM_OBDELIX_ContainerRefresh");
        public static WinAPIMessage msgContainerShowFloating = new WinAPIMessage("WM_OBDELIX_ContainerShowFloating");
        public static WinAPIMessage msgDelProc = new WinAPIMessage("WM_OBDELIX_DelProc");
        public static WinAPIMessage msgDeleteForm = new WinAPIMessage("WM_OBDELIX_DeleteForm");
        public static WinAPIMessage msgDragOverMinimized = new WinAPIMessage("WM_OBDELIX_DragOverMinimized");
        public static WinAPIMessage msgEndTransaction = new WinAPIMessage("WM_OBDELIX_EndTransaction");
        public static WinAPIMessage msgExistServiceForm = new WinAPIMessage("WM_OBDELIX_ExistServiceForm");
        public static WinAPIMessage msgExists = new WinAPIMessage("WM_OBDELIX_Exists");
        public static WinAPIMessage msgExistsLayout = new WinAPIMessage("WM_OBDELIX_ExistsLayout");
        public static WinAPIMessage msgGetAppWindowPos = new WinAPIMessage("WM_OBDELIX_GetAppWindowPos");
        public static WinAPIMessage msgGetCaption = new WinAPIMessage("WM_OBDELIX_GetCaption");
        public static WinAPIMessage msgGetContainerForm = new WinAPIMessage("WM_OBDELIX_GetContainerForm");
        public static WinAPIMessage msgGetDragLaoyoutParams = new WinAPIMessage("WM_OBDELIX_GetDragLaoyoutParams");
        public static WinAPIMessage msgGetFormDefaultSize = new WinAPIMessage("WM_OBDELIX_GetFormDefaultSize");
        public static WinAPIMessage msgGetRegionParam = new WinAPIMessage("WM_OBDELIX_GetRegionParam");
        public static WinAPIMessage msgGetRegionSize = new WinAPIMessage("WM_OBDELIX_GetRegionSize");
        public static WinAPIMessage msgGetTypeSublass = new WinAPIMessage("WM_OBDELIX_GetTypeSublass");
        public static WinAPIMessage msgHideAllRegionForms = new WinAPIMessage("WM_OBDELIX_HideAllRegionForms");
        public static WinAPIMessage msgHideFloating = new WinAPIMessage("WM_OBDELIX_HideFloating");
        public static WinAPIMessage msgHostVisibleChanging = new WinAPIMessage("WM_OBDELIX_HostVisibleChanging");
        public static WinAPIMessage msgNegotiateWindowPane = new WinAPIMessage("WM_OBDELIX_NegotiateWindowPane");
        public static WinAPIMessage msgObdelixCloseButtonClick = new WinAPIMessage("WM_OBDELIX_ObdelixCloseButtonClick");
        public static WinAPIMessage msgObdelixCommand = new WinAPIMessage("WM_OBDELIX_ObdelixCommand");
        public static WinAPIMessage msgObdelixDestroyEmbededWindow = new WinAPIMessage("WM_OBDELIX_ObdelixDestroyEmbededWindow");
        public static WinAPIMessage msgObdelixManagerCommand = new WinAPIMessage("WM_OBDELIX_ObdelixManagerCommand");
        public static WinAPIMessage msgReadingPaneHide = new WinAPIMessage("WM_OBDELIX_ReadingPaneHide");
        public static WinAPIMessage msgReadingPaneHideFromSbcls = new WinAPIMessage("WM_OBDELIX_ReadingPaneHideFromSbcls");
        public static WinAPIMessage msgReadingPaneShow = new WinAPIMessage("WM_OBDELIX_ReadingPaneShow");
        public static WinAPIMessage msgRedesignSupport = new WinAPIMessage("WM_OBDELIX_RedesignSupport");
        public static WinAPIMessage msgRemovingWndProc = new WinAPIMessage("WM_OBDELIX_RemovingWndProc");
        public static WinAPIMessage msgSetActivate = new WinAPIMessage("WM_OBDELIX_SetActivate");
        public static WinAPIMessage msgSetContainer = new WinAPIMessage("WM_OBDELIX_SetContainer");
        public static WinAPIMessage msgSetDragForm = new WinAPIMessage("WM_OBDELIX_SetDragForm");
        public static WinAPIMessage msgSetDragItems = new WinAPIMessage("WM_OBDELIX_SetDragItems");
        public static WinAPIMessage msgSetFloatingPos = new WinAPIMessage("WM_OBDELIX_SetFloatingPos");
        public static WinAPIMessage msgSetLatestProc = new WinAPIMessage("WM_OBDELIX_SetLatestProc");
        public static WinAPIMessage msgSetMainPos = new WinAPIMessage("WM_OBDELIX_SetMainPos");
        public static WinAPIMessage msgSetNewProc = new WinAPIMessage("WM_OBDELIX_SetNewProc");
        public static WinAPIMessage msgSetRegionParam = new WinAPIMessage("WM_OBDELIX_SetRegionParam");
        public static WinAPIMessage msgShowFloating = new WinAPIMessage("WM_OBDELIX_ShowFloating");
        public static WinAPIMessage msgStartTransaction = new WinAPIMessage("WM_OBDELIX_StartTransaction");
        public static WinAPIMessage msgSupportMinimize = new WinAPIMessage("WM_OBDELIX_SupportMinimize");
        public static WinAPIMessage msgSwapController = new WinAPIMessage("WM_OBDELIX_SwapController");
        public static WinAPIMessage msgUpdateClipRegion = new WinAPIMessage("WM_OBDELIX_UpdateClipRegion");
        public static WinAPIMessage msgUpdateFormParam = new WinAPIMessage("WM_OBDELIX_UpdateFormParam");
        public static WinAPIMessage msgWMIGetControl = new WinAPIMessage("WM_OBDELIX_WMIGetControl");
        public static WinAPIMessage msgWMIPosChange = new WinAPIMessage("WM_OBDELIX_WMIPosChange");
        public static WinAPIMessage msgWMISetPos = new WinAPIMessage("WM_OBDELIX_WMISetPos");
    }
}
