using System;
using System.ComponentModel;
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
            InitProperties(property);
        }

        /// <summary>
        /// Dock layouts are shown in a custom task pane of the explorer, whose service window then
        /// hosts the form; other layouts go straight into the found window.
        /// </summary>
        internal void ObdelixOlShow(AppWindowProperty property, bool checkCTPs)
        {
            InitProperties(property);
            if (IsDockLayout() && manager != null && item != null)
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

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (collection != null)
                    collection.Remove(this);
                collection = null;
                item = null;
                manager = null;
            }
            base.Dispose(disposing);
        }
    }
}
