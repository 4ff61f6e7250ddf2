using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FenveRa.Extensions;

namespace FenveRa
{
    /// <summary>
    /// Base class of the add-in's forms: the manager creates an instance for an item and an
    /// explorer or inspector, embeds it in the item's region and tells it about Outlook's events.
    /// </summary>
    public class OBDELIXOlForm : OBDELIXForm
    {
        private OBDELIXOlFormsCollectionItem item;
        private FenveRaManager manager;
        private OBDELIXOlCachedFormsCollection collection;
        internal IntPtr outlookWindowHandle = IntPtr.Zero;
        private bool isExplorerForm;
        private bool isInspectorForm;
        private OBDELIXOlExplorerItemTypes explorerItemType = OBDELIXOlExplorerItemTypes.olUnknownItem;
        private OBDELIXOlReadingPaneLayout readingPaneLayout = OBDELIXOlReadingPaneLayout.Off;
        private OBDELIXOlInspectorItemTypes inspectorItemTypes = OBDELIXOlInspectorItemTypes.olUnknown;
        private OBDELIXOlMailPostInspectorType mailPostInspectorType = OBDELIXOlMailPostInspectorType.Standard;

        #region Nested event args

        public class OBDELIXInspectorActivateEventArgs : EventArgs, IDisposable
        {
            private IntPtr inspectorWindowHandle;
            internal OBDELIXInspectorActivateEventArgs(IntPtr inspectorWindowHandle) { this.inspectorWindowHandle = inspectorWindowHandle; }
            public IntPtr InspectorWindowHandle { get { return inspectorWindowHandle; } }
            public void Dispose() { inspectorWindowHandle = IntPtr.Zero; }
        }

        public class OBDELIXNewInspectorEventArgs : EventArgs, IDisposable
        {
            private IntPtr inspectorWindowHandle;
            internal OBDELIXNewInspectorEventArgs(IntPtr inspectorWindowHandle) { this.inspectorWindowHandle = inspectorWindowHandle; }
            public IntPtr InspectorWindowHandle { get { return inspectorWindowHandle; } }
            public void Dispose() { inspectorWindowHandle = IntPtr.Zero; }
        }

        /// <summary>By default the close button hides the form and keeps its item enabled.</summary>
        public class OBDELIXCloseButtonClickEventArgs : EventArgs, IDisposable
        {
            private bool closeForm = true;
            private bool disableItem;
            internal OBDELIXCloseButtonClickEventArgs() { }
            public bool CloseForm { get { return closeForm; } set { closeForm = value; } }
            public bool DisableItem { get { return disableItem; } set { disableItem = value; } }
            public void Dispose() { }
        }

        #endregion Nested event args

        #region Events

        public event EventHandler OBDELIXSelectionChange;
        public event EventHandler OBDELIXBeforeInspectorSubpaneClose;
        public event EventHandler<OBDELIXInspectorActivateEventArgs> OBDELIXInspectorActivate;
        public event EventHandler<OBDELIXNewInspectorEventArgs> OBDELIXNewInspector;
        public event EventHandler<OBDELIXCloseButtonClickEventArgs> OBDELIXCloseButtonClick;

        internal void RaiseOBDELIXSelectionChange(object sender)
        {
            EventHandler handler = OBDELIXSelectionChange;
            if (handler != null)
                handler(sender, EventArgs.Empty);
        }

        internal void RaiseOBDELIXBeforeInspectorSubpaneClose()
        {
            EventHandler handler = OBDELIXBeforeInspectorSubpaneClose;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected internal virtual void OnOBDELIXInspectorActivate(OBDELIXInspectorActivateEventArgs e)
        {
            EventHandler<OBDELIXInspectorActivateEventArgs> handler = OBDELIXInspectorActivate;
            if (handler != null)
                handler(this, e);
        }

        protected internal virtual void OnOBDELIXNewInspector(OBDELIXNewInspectorEventArgs e)
        {
            EventHandler<OBDELIXNewInspectorEventArgs> handler = OBDELIXNewInspector;
            if (handler != null)
                handler(this, e);
        }

        protected internal virtual void OnOBDELIXCloseButtonClick(OBDELIXCloseButtonClickEventArgs e)
        {
            EventHandler<OBDELIXCloseButtonClickEventArgs> handler = OBDELIXCloseButtonClick;
            if (handler != null)
                handler(this, e);
        }

        #endregion Events

        #region Properties

        [Browsable(false)]
        public OBDELIXOlFormsCollectionItem Item
        {
            get { return item; }
            internal set { item = value; }
        }

        [Browsable(false)]
        public bool IsExplorerForm { get { return isExplorerForm; } }

        [Browsable(false)]
        public bool IsInspectorForm { get { return isInspectorForm; } }

        /// <summary>Set by Hide: the manager leaves the form hidden until Show or a new folder.</summary>
        [Browsable(false)]
        public bool IsHiddenByDeveloper { get; set; }

        /// <summary>The form on top of its region.</summary>
        internal bool Active { get { return Visible; } }

        internal IntPtr fAppHandle { get { return fAppWindow != null ? fAppWindow.Handle : IntPtr.Zero; } }

        internal override bool IsClientLayout
        {
            get
            {
                return item != null && (isExplorerForm ? item.IsReadingPaneClientLayout || item.IsFolderViewClientLayout
                    : isInspectorForm && item.IsInspectorRegionClientLayout);
            }
        }

        internal override bool IsInspector()
        {
            return isInspectorForm;
        }

        internal override bool IsSubstInspectorRegion()
        {
            return isInspectorForm && item != null && item.InspectorLayout == OBDELIXOlInspectorLayout.CompleteReplacement;
        }

        #endregion Properties

        internal void SetCollection(OBDELIXOlCachedFormsCollection collection)
        {
            this.collection = collection;
        }

        internal static OBDELIXOlServiceForm CreateInstanceForClientLayout(FenveRaManager manager, string name)
        {
            OBDELIXOlServiceForm form = new OBDELIXOlServiceForm();
            form.Name = name;
            return form;
        }

        #region Layout keys

        internal static string GetExplorerLayoutKey(OBDELIXOlExplorerLayout ExplorerLayout, bool Is106510661067Layout,
            OBDELIXOlExplorerItemTypes ExplorerItemType, OBDELIXOlReadingPaneLayout ReadingPaneLayout, ObdelixItemType ItemType)
        {
            string key = "Explorer_" + (int)ExplorerLayout + "_" + (int)ItemType;
            if (Is106510661067Layout)
                key += "_RP" + (int)ReadingPaneLayout;
            if (ExplorerItemType != OBDELIXOlExplorerItemTypes.olUnknownItem)
                key += "_" + (int)ExplorerItemType;
            return key;
        }

        internal static string GetInspectorLayoutKey(OBDELIXOlInspectorLayout InspectorLayout)
        {
            return "Inspector_" + (int)InspectorLayout;
        }

        internal override string ObdelixLayoutKey()
        {
            if (item == null)
                return base.ObdelixLayoutKey();
            if (isInspectorForm)
                return GetInspectorLayoutKey(item.InspectorLayout);
            return GetExplorerLayoutKey(item.ExplorerLayout, item.Is106510661067Layout, explorerItemType, readingPaneLayout, (ObdelixItemType)fItemType);
        }

        #endregion Layout keys

        #region Showing

        internal void InitializeForm(OBDELIXOlExplorerArguments ExplorerArgs, AppWindowProperty property)
        {
            manager = FenveRaManager.Singleton;
            isExplorerForm = true;
            isInspectorForm = false;
            outlookWindowHandle = ExplorerArgs.ExplorerWindowHandle;
            explorerItemType = ExplorerArgs.ExplorerItemType;
            readingPaneLayout = ExplorerArgs.ReadingPaneLayout;
            InitProperties(property);
        }

        internal void InitializeForm(OBDELIXOlInspectorArguments InspectorArgs, AppWindowProperty property)
        {
            manager = FenveRaManager.Singleton;
            isExplorerForm = false;
            isInspectorForm = true;
            outlookWindowHandle = InspectorArgs.InspectorWindowHandle;
            inspectorItemTypes = InspectorArgs.InspectorItemTypes;
            mailPostInspectorType = InspectorArgs.MailPostInspectorType;
            InitProperties(property);
        }

        /// <summary>
        /// Dock layouts are shown in a custom task pane of the explorer, whose service window then
        /// hosts the form; other layouts go straight into the found window.
        /// </summary>
        internal void ObdelixOlShow(AppWindowProperty property, bool checkCTPs)
        {
            InitProperties(property);
            if (IsDockLayout())
            {
                if (checkCTPs)
                    manager.ShowCTP(GetExplorer(), GetCTPParams(true));
                IntPtr dock = Utils.FindAnyChildWindow(HostHandle, "MsoDock" + Utils.WindowLayoutToString(fObdelixLayout), "", false);
                if (dock != IntPtr.Zero)
                    fAppWindowProperty.WindowHandle = Utils.FindAnyChildWindow(dock, Utils.ServiceCTPCaption, "", false);
            }
            ShowInternal();
        }

        /// <summary>The registered explorer the form is shown in, or null.</summary>
        private object GetExplorer()
        {
            object explorer = null;
            if (manager != null && isExplorerForm)
                manager.GetRegisterExplorer(outlookWindowHandle, ref explorer);
            return explorer;
        }

        private OBDELIXOlCTPParams GetCTPParams(bool expanded)
        {
            OBDELIXOlCTPParams param = new OBDELIXOlCTPParams();
            param.pType = 0;
            param.splitter = 0;
            param.position = FenveRaManager.ConvertOBDELIXOlExplorerLayoutToObdelixDockPosition(item.ExplorerLayout);
            int size = 0;
            if (expanded)
                GetUserSize(ref size);
            param.size = size;
            param.themeIndex = (short)manager.OfficeThemeIndex;
            param.splitterSize = 4;
            return param;
        }

        internal override void UpdateDockLayout(bool expanded = true)
        {
            object explorer = IsDockLayout() && item != null ? GetExplorer() : null;
            if (explorer != null)
                manager.UpdateCTP(explorer, GetCTPParams(expanded));
            else
                base.UpdateDockLayout(expanded);
        }

        internal void InternalHideCTP(OBDELIXWindowLayout layout)
        {
            object explorer = GetExplorer();
            if (explorer == null)
                return;
            switch (layout)
            {
                case OBDELIXWindowLayout.DockLeft: manager.HideCTP(ObdelixDockPosition.dockLeft, explorer); break;
                case OBDELIXWindowLayout.DockTop: manager.HideCTP(ObdelixDockPosition.dockTop, explorer); break;
                case OBDELIXWindowLayout.DockRight: manager.HideCTP(ObdelixDockPosition.dockRight, explorer); break;
                case OBDELIXWindowLayout.DockBottom: manager.HideCTP(ObdelixDockPosition.dockBottom, explorer); break;
            }
        }

        /// <summary>Shows a form hidden by Hide again where its item allows it.</summary>
        public new void Show()
        {
            IsHiddenByDeveloper = false;
            if (manager != null)
                manager.TryProcessTheOBDELIXOlFormShowMethod(this);
        }

        /// <summary>Takes the form out of its region until Show is called.</summary>
        public new void Hide()
        {
            IsHiddenByDeveloper = true;
            HideByManager();
        }

        internal override void HideByManager()
        {
            InternalHideCTP(fObdelixLayout);
            base.HideByManager();
        }

        #endregion Showing

        #region Drag and drop

        /// <summary>
        /// The region drag container asks the form for its drop targets (msgSetDragItems), for the
        /// state and size of the focused one (msgGetDragLaoyoutParams) and hands on the drop
        /// (msgSetDragForm).
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == (int)SubclassMessages.msgSetDragItems && m.WParam != IntPtr.Zero)
            {
                SendDragItems(m.WParam);
                m.Result = (IntPtr)SubclassMessages.resOk;
            }
            else if (m.Msg == (int)SubclassMessages.msgGetDragLaoyoutParams && m.LParam != IntPtr.Zero)
            {
                if (item != null && manager != null)
                {
                    ObdelixDragLayoutParams param = (ObdelixDragLayoutParams)Marshal.PtrToStructure(m.LParam, typeof(ObdelixDragLayoutParams));
                    param.Disabled = !IsDropAllowed(param.ItemType, param.Layout);
                    if (!param.Disabled)
                        param.LayoutSize = isExplorerForm
                            ? manager.GetExplorerRegionSize(manager.GetExplorerLayout(param.ItemType, param.Layout), item.Is106510661067Layout, explorerItemType, readingPaneLayout, param.ItemType)
                            : manager.GetInspectorRegionSize(manager.GetInspectorLayout(param.ItemType, param.Layout));
                    Marshal.StructureToPtr(param, m.LParam, false);
                    m.Result = (IntPtr)SubclassMessages.resOk;
                }
            }
            else if (m.Msg == (int)SubclassMessages.msgSetDragForm)
            {
                SetDragForm((ObdelixItemType)(int)m.WParam, (OBDELIXWindowLayout)(int)m.LParam);
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        private bool IsDropAllowed(ObdelixItemType itemType, OBDELIXWindowLayout layout)
        {
            return isExplorerForm
                ? manager.CheckExplorerAllowedDropRegion(item, itemType, layout, explorerItemType)
                : manager.CheckInspectorAllowedDropRegion(item, itemType, layout, inspectorItemTypes, mailPostInspectorType);
        }

        /// <summary>
        /// One target for each window the item may be dropped on: a single side, all sides when
        /// several (or the client area) are allowed, and every side of a task pane on its own.
        /// </summary>
        private void SendDragItems(IntPtr dragContainer)
        {
            ArrayList items = new ArrayList();
            if (item != null && manager != null && item.IsDragDropAllowed)
            {
                if (isExplorerForm)
                {
                    foreach (OBDELIXOlExplorerAllowedDropRegions region in Enum.GetValues(typeof(OBDELIXOlExplorerAllowedDropRegions)))
                    {
                        if (region != OBDELIXOlExplorerAllowedDropRegions.Unknown && (item.ExplorerAllowedDropRegions & region) == region)
                            AddDragItem(items, manager.GetExplorerAllowedDropObdelixItemType(region, explorerItemType), manager.GetExplorerObdelixLayout(region));
                    }
                }
                else if (isInspectorForm)
                {
                    ObdelixItemType itemType = manager.GetInspectorAllowedDropObdelixItemType(inspectorItemTypes, mailPostInspectorType);
                    foreach (OBDELIXOlInspectorAllowedDropRegions region in Enum.GetValues(typeof(OBDELIXOlInspectorAllowedDropRegions)))
                    {
                        if (region != OBDELIXOlInspectorAllowedDropRegions.Unknown && (item.InspectorAllowedDropRegions & region) == region)
                            AddDragItem(items, itemType, manager.GetInspectorObdelixLayout(region));
                    }
                }
            }
            ObdelixDragItemListHeader header = new ObdelixDragItemListHeader();
            header.Allowed = items.Count > 0;
            header.Count = items.Count;
            header.ListItems = ObdelixMarshal.NewPtrForObdelixDragItems(items);
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(header));
            try
            {
                Marshal.StructureToPtr(header, ptr, false);
                WindowsAPI.SendMessage(dragContainer, (int)SubclassMessages.msgSetDragItems, IntPtr.Zero, ptr);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
                Marshal.FreeHGlobal(header.ListItems);
            }
        }

        private void AddDragItem(ArrayList items, ObdelixItemType itemType, OBDELIXWindowLayout layout)
        {
            if (itemType == ObdelixItemType.OlUnknown)
                return;
            IntPtr handle = itemType == ObdelixItemType.OfficeTaskPane ? outlookWindowHandle
                : Utils.GetAppWindowHandle((int)manager.OutlookVersion, itemType, outlookWindowHandle);
            if (handle == IntPtr.Zero)
                return;
            DragWindowLayouts side;
            switch ((OBDELIXWindowLayout)((int)layout >= 256 ? (int)layout >> 8 : (int)layout))
            {
                case OBDELIXWindowLayout.Left: side = DragWindowLayouts.Left; break;
                case OBDELIXWindowLayout.Top: side = DragWindowLayouts.Top; break;
                case OBDELIXWindowLayout.Right: side = DragWindowLayouts.Right; break;
                case OBDELIXWindowLayout.Bottom: side = DragWindowLayouts.Bottom; break;
                default: side = DragWindowLayouts.All; break;
            }
            for (int i = 0; i < items.Count; i++)
            {
                ObdelixDragItemParams known = (ObdelixDragItemParams)items[i];
                if (known.ItemType == itemType && known.ItemHandle == handle && itemType != ObdelixItemType.OfficeTaskPane)
                {
                    if (known.DragLayout != side)
                    {
                        known.DragLayout = DragWindowLayouts.All;
                        items[i] = known;
                    }
                    return;
                }
            }
            ObdelixDragItemParams param = new ObdelixDragItemParams();
            param.DragLayout = side;
            param.ItemType = itemType;
            param.ItemHandle = handle;
            items.Add(param);
        }

        /// <summary>Moves the item's forms to the region they were dropped on and keeps the choice.</summary>
        private void SetDragForm(ObdelixItemType itemType, OBDELIXWindowLayout layout)
        {
            if (item == null || manager == null || !IsDropAllowed(itemType, layout))
                return;
            if (isExplorerForm)
            {
                OBDELIXOlExplorerLayout explorerLayout = manager.GetExplorerLayout(itemType, layout);
                if (explorerLayout == OBDELIXOlExplorerLayout.Unknown || explorerLayout == item.ExplorerLayout)
                    return;
                item.ExplorerLayout = explorerLayout;
                item.SaveLayoutsToRegistry();
                manager.ExplorerFormsHideShow(item);
            }
            else if (isInspectorForm)
            {
                OBDELIXOlInspectorLayout inspectorLayout = manager.GetInspectorLayout(itemType, layout);
                if (inspectorLayout == OBDELIXOlInspectorLayout.Unknown || inspectorLayout == item.InspectorLayout)
                    return;
                item.InspectorLayout = inspectorLayout;
                item.SaveLayoutsToRegistry();
                HideByManager();
                manager.TryProcessTheOBDELIXOlFormShowMethod(this);
            }
        }

        #endregion Drag and drop

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                collection = null;
                item = null;
                manager = null;
            }
            base.Dispose(disposing);
        }
    }
}
