using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Win32;
using FenveRa.Extensions;

namespace FenveRa
{
    /// <summary>
    /// One entry of FenveRaManager.Items: which form class is embedded, in which explorer and
    /// inspector regions and for which folders and item types, plus the instances created for it.
    /// </summary>
    [ToolboxItem(false)]
    [DesignTimeVisible(false)]
    public class OBDELIXOlFormsCollectionItem : Component
    {
        private FenveRaManager owner;
        internal OBDELIXOlCachedFormsCollection formInstances = new OBDELIXOlCachedFormsCollection();
        private List<string> folderNames = new List<string>();

        private bool enabled = true;
        private string formClassName = string.Empty;
        private string folderName = string.Empty;
        private OBDELIXOlExplorerLayout explorerLayout = OBDELIXOlExplorerLayout.Unknown;
        private OBDELIXOlInspectorLayout inspectorLayout = OBDELIXOlInspectorLayout.Unknown;
        private OBDELIXOlExplorerItemTypes explorerItemTypes = OBDELIXOlExplorerItemTypes.olUnknownItem;
        private OBDELIXOlInspectorItemTypes inspectorItemTypes = OBDELIXOlInspectorItemTypes.olUnknown;
        private OBDELIXOlExplorerAllowedDropRegions explorerAllowedDropRegions = OBDELIXOlExplorerAllowedDropRegions.Unknown;
        private OBDELIXOlInspectorAllowedDropRegions inspectorAllowedDropRegions = OBDELIXOlInspectorAllowedDropRegions.Unknown;

        #region Properties

        [DefaultValue(true)]
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        /// <summary>Full name of the form class, looked up in the assembly that called Initialize.</summary>
        [DefaultValue("")]
        public string FormClassName
        {
            get { return formClassName; }
            set { formClassName = value; }
        }

        /// <summary>The type name part of FormClassName ("Ns.Form, Assembly" gives "Ns.Form").</summary>
        internal string AssemblyFormClassName
        {
            get
            {
                int comma = formClassName.IndexOf(',');
                return (comma < 0 ? formClassName : formClassName.Substring(0, comma)).Trim();
            }
        }

        /// <summary>A folder path, or "*" for every folder.</summary>
        [DefaultValue("")]
        public string FolderName
        {
            get { return folderName; }
            set { folderName = value; }
        }

        public List<string> FolderNames
        {
            get { return folderNames; }
        }

        [DefaultValue(OBDELIXOlExplorerLayout.Unknown)]
        public OBDELIXOlExplorerLayout ExplorerLayout
        {
            get { return explorerLayout; }
            set { explorerLayout = value; }
        }

        [DefaultValue(OBDELIXOlInspectorLayout.Unknown)]
        public OBDELIXOlInspectorLayout InspectorLayout
        {
            get { return inspectorLayout; }
            set { inspectorLayout = value; }
        }

        public OBDELIXOlExplorerItemTypes ExplorerItemTypes
        {
            get { return explorerItemTypes; }
            set { explorerItemTypes = value; }
        }

        public OBDELIXOlInspectorItemTypes InspectorItemTypes
        {
            get { return inspectorItemTypes; }
            set { inspectorItemTypes = value; }
        }

        public OBDELIXOlExplorerAllowedDropRegions ExplorerAllowedDropRegions
        {
            get { return explorerAllowedDropRegions; }
            set { explorerAllowedDropRegions = value; }
        }

        public OBDELIXOlInspectorAllowedDropRegions InspectorAllowedDropRegions
        {
            get { return inspectorAllowedDropRegions; }
            set { inspectorAllowedDropRegions = value; }
        }

        /// <summary>Forms of a cached item survive the hiding of their pane; others are deleted.</summary>
        [DefaultValue(false)]
        public bool Cached { get; set; }

        [DefaultValue(null)]
        public string Tag { get; set; }

        /// <summary>Drag-and-drop is allowed when a drop region besides the item's own is set.</summary>
        internal bool IsDragDropAllowed
        {
            get
            {
                return explorerAllowedDropRegions != OBDELIXOlExplorerAllowedDropRegions.Unknown
                    || inspectorAllowedDropRegions != OBDELIXOlInspectorAllowedDropRegions.Unknown;
            }
        }

        #endregion Properties

        #region Layout groups

        internal bool IsSuperGridLayout
        {
            get
            {
                return explorerLayout == OBDELIXOlExplorerLayout.TopSubpane || explorerLayout == OBDELIXOlExplorerLayout.BottomSubpane
                    || explorerLayout == OBDELIXOlExplorerLayout.LeftSubpane || explorerLayout == OBDELIXOlExplorerLayout.RightSubpane;
            }
        }

        internal bool IsReadingPaneLayout
        {
            get
            {
                return explorerLayout == OBDELIXOlExplorerLayout.TopReadingPane || explorerLayout == OBDELIXOlExplorerLayout.BottomReadingPane
                    || explorerLayout == OBDELIXOlExplorerLayout.LeftReadingPane || explorerLayout == OBDELIXOlExplorerLayout.RightReadingPane;
            }
        }

        internal bool IsNavigationPaneLayout { get { return explorerLayout == OBDELIXOlExplorerLayout.BottomNavigationPane; } }

        /// <summary>Outlook 2000/2002 show the navigation pane's forms in the Outlook bar.</summary>
        internal bool IsOutlookBarLayout
        {
            get { return IsNavigationPaneLayout && owner.OutlookVersion < OBDELIXOutlookVersion.v2003; }
        }

        internal bool IsTodoBarLayout { get { return explorerLayout == OBDELIXOlExplorerLayout.BottomTodoBar; } }

        internal bool IsWebViewPaneLayout { get { return explorerLayout == OBDELIXOlExplorerLayout.WebViewPane; } }

        internal bool IsDockLayout
        {
            get
            {
                return explorerLayout == OBDELIXOlExplorerLayout.DockTop || explorerLayout == OBDELIXOlExplorerLayout.DockBottom
                    || explorerLayout == OBDELIXOlExplorerLayout.DockLeft || explorerLayout == OBDELIXOlExplorerLayout.DockRight;
            }
        }

        internal bool IsReadingPaneClientLayout { get { return explorerLayout == OBDELIXOlExplorerLayout.ReadingPane; } }

        internal bool IsFolderViewClientLayout { get { return explorerLayout == OBDELIXOlExplorerLayout.FolderView; } }

        internal bool IsInspectorRegionClientLayout
        {
            get { return inspectorLayout == OBDELIXOlInspectorLayout.InspectorRegion || inspectorLayout == OBDELIXOlInspectorLayout.CompleteReplacement; }
        }

        /// <summary>The layouts placed beside the reading pane, whose sides follow it (1065, 1066, 1067).</summary>
        internal bool Is106510661067Layout
        {
            get { return IsReadingPaneLayout || IsReadingPaneClientLayout; }
        }

        internal bool IsInLayoutGroup(OBDELIXOlExplorerLayoutGroups group)
        {
            switch (group)
            {
                case OBDELIXOlExplorerLayoutGroups.NavigationPane: return IsNavigationPaneLayout;
                case OBDELIXOlExplorerLayoutGroups.OutlookBar: return IsOutlookBarLayout;
                case OBDELIXOlExplorerLayoutGroups.ReadingPane: return IsReadingPaneLayout || IsReadingPaneClientLayout;
                case OBDELIXOlExplorerLayoutGroups.TodoBar: return IsTodoBarLayout;
            }
            return false;
        }

        #endregion Layout groups

        #region Context

        internal void SetOwner(FenveRaManager owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// An enabled item with a form class and an explorer layout matches a folder named in
        /// FolderName ("*" for all) or FolderNames, or a folder of one of its ExplorerItemTypes.
        /// </summary>
        internal bool CorrespondExplorerContext(OBDELIXOlExplorerArguments ExplorerArgs)
        {
            if (!OBDELIXOlCompatibilityVersion1.IsEnableForExplorer(this))
                return false;
            string fullFolderName = ExplorerArgs.FullFolderName;
            if (folderName.Trim() == "*")
                return true;
            if (folderName.Trim() != string.Empty && Globals.CompareOBDELIXStrings(Globals.WithoutLastChar(folderName.TrimStart('\\'), '\\'), fullFolderName))
                return true;
            foreach (string name in folderNames)
            {
                if (Globals.CompareOBDELIXStrings(Globals.WithoutLastChar(name.TrimStart('\\'), '\\'), fullFolderName))
                    return true;
            }
            return Globals.CheckOlExplorerItemTypes(explorerItemTypes, ExplorerArgs.FolderDefaultItemType);
        }

        internal bool CorrespondInspectorContext(OBDELIXOlInspectorArguments InspectorArgs)
        {
            if (!enabled || formClassName.Trim() == string.Empty || inspectorLayout == OBDELIXOlInspectorLayout.Unknown)
                return false;
            return InspectorArgs.InspectorItemTypes != OBDELIXOlInspectorItemTypes.olUnknown
                && Globals.CheckOlInspectorItemTypes(inspectorItemTypes, InspectorArgs.InspectorItemTypes);
        }

        internal void SetExplorerAppWindowProperty(OBDELIXOlExplorerArguments ExplorerArgs, ref AppWindowProperty property)
        {
            Globals.NewAppWindowProperty(ref property);
            ObdelixItemType itemType = owner.GetExplorerObdelixItemType(explorerLayout, ExplorerArgs);
            property.ItemType = (int)itemType;
            property.Layout = IsDockLayout ? -1 : (int)owner.GetExplorerObdelixLayout(this, itemType);
            property.HostHandle = ExplorerArgs.ExplorerWindowHandle;
            property.HostVersion = (int)owner.OutlookVersion;
            if (!IsDockLayout)
                property.WindowHandle = Utils.GetAppWindowHandle((int)owner.OutlookVersion, itemType, ExplorerArgs.ExplorerWindowHandle);
        }

        internal void SetInspectorAppWindowProperty(OBDELIXOlInspectorArguments InspectorArgs, ref AppWindowProperty property)
        {
            Globals.NewAppWindowProperty(ref property);
            ObdelixItemType itemType = InspectorArgs.ContextInspectorObdelixItemType;
            property.ItemType = (int)itemType;
            property.Layout = (int)owner.GetInspectorObdelixLayout(FenveRaManager.ConvertLayoutToAllowedDropRegion(inspectorLayout));
            property.HostHandle = InspectorArgs.InspectorWindowHandle;
            property.HostVersion = (int)owner.OutlookVersion;
            property.WindowHandle = Utils.GetAppWindowHandle((int)owner.OutlookVersion, itemType, InspectorArgs.InspectorWindowHandle);
        }

        #endregion Context

        #region Layouts stored after drag-and-drop

        private string LayoutValueName(string kind)
        {
            return formClassName + "." + kind;
        }

        internal void LoadExplorerLayoutFromRegistry()
        {
            object value = ReadLayout("ExplorerLayout");
            if (value is int && Enum.IsDefined(typeof(OBDELIXOlExplorerLayout), (int)value))
                explorerLayout = (OBDELIXOlExplorerLayout)(int)value;
        }

        internal void LoadInspectorLayoutFromRegistry()
        {
            object value = ReadLayout("InspectorLayout");
            if (value is int && Enum.IsDefined(typeof(OBDELIXOlInspectorLayout), (int)value))
                inspectorLayout = (OBDELIXOlInspectorLayout)(int)value;
        }

        /// <summary>Keeps the layouts a drag-and-drop chose for the next start.</summary>
        internal void SaveLayoutsToRegistry()
        {
            RegistryKey key = owner.ObdelixLocalRegistryKey();
            if (key == null)
                return;
            try
            {
                key.SetValue(LayoutValueName("ExplorerLayout"), (int)explorerLayout);
                key.SetValue(LayoutValueName("InspectorLayout"), (int)inspectorLayout);
            }
            finally
            {
                key.Close();
            }
        }

        private object ReadLayout(string kind)
        {
            RegistryKey key = owner.ObdelixLocalRegistryKey();
            if (key == null)
                return null;
            try
            {
                return key.GetValue(LayoutValueName(kind));
            }
            finally
            {
                key.Close();
            }
        }

        #endregion

        #region Form instances

        internal int FormInstanceCount
        {
            get { return formInstances.Count; }
        }

        internal OBDELIXOlForm FormInstances(int index)
        {
            return formInstances[index];
        }

        /// <summary>
        /// Creates a form instance unless creation was cancelled: of the class a handler chose, else
        /// of FormClassName from the calling assembly. Null when no form could be made.
        /// </summary>
        internal OBDELIXOlForm GetForm(bool cancel, Type formClassType)
        {
            if (cancel)
                return null;
            OBDELIXOlForm form = null;
            if (formClassType != null)
                form = Activator.CreateInstance(formClassType) as OBDELIXOlForm;
            else if (owner.CallingAssembly != null)
                form = owner.CallingAssembly.CreateInstance(AssemblyFormClassName) as OBDELIXOlForm;
            if (form != null)
            {
                form.Item = this;
                formInstances.Add(form);
            }
            return form;
        }

        internal OBDELIXOlForm FindExplorerForm(OBDELIXOlExplorerArguments ExplorerArgs)
        {
            return Find(true, ExplorerArgs.ExplorerWindowHandle, false);
        }

        internal OBDELIXOlForm FindInspectorForm(OBDELIXOlInspectorArguments InspectorArgs)
        {
            return Find(false, InspectorArgs.InspectorWindowHandle, false);
        }

        internal OBDELIXOlForm GetFirstVisibleExplorerForm(OBDELIXOlExplorerArguments ExplorerArgs)
        {
            return Find(true, ExplorerArgs.ExplorerWindowHandle, true);
        }

        internal OBDELIXOlForm GetFirstVisibleInspectorForm(OBDELIXOlInspectorArguments InspectorArgs)
        {
            return Find(false, InspectorArgs.InspectorWindowHandle, true);
        }

        /// <summary>The active form of an inspector is the one shown in its region.</summary>
        internal OBDELIXOlForm GetActiveInspectorForm(OBDELIXOlInspectorArguments InspectorArgs)
        {
            return Find(false, InspectorArgs.InspectorWindowHandle, true);
        }

        private OBDELIXOlForm Find(bool explorer, IntPtr outlookWindowHandle, bool visibleOnly)
        {
            foreach (OBDELIXOlForm form in formInstances)
            {
                if ((explorer ? form.IsExplorerForm : form.IsInspectorForm) && form.outlookWindowHandle == outlookWindowHandle
                    && (!visibleOnly || form.Visible))
                    return form;
            }
            return null;
        }

        private void HideWhere(Predicate<OBDELIXOlForm> match)
        {
            foreach (OBDELIXOlForm form in formInstances.Cast<OBDELIXOlForm>().ToArray())
            {
                if (form.Visible && match(form))
                    form.HideByManager();
            }
        }

        private void DeleteWhere(Predicate<OBDELIXOlForm> match)
        {
            foreach (OBDELIXOlForm form in formInstances.Cast<OBDELIXOlForm>().ToArray())
            {
                if (match(form))
                    formInstances.Remove(form);
            }
        }

        private bool IsFormOf(OBDELIXOlForm form, OBDELIXOlExplorerArguments ExplorerArgs)
        {
            return form.IsExplorerForm && form.outlookWindowHandle == ExplorerArgs.ExplorerWindowHandle;
        }

        internal void HideExplorerForms(OBDELIXOlExplorerArguments ExplorerArgs)
        {
            HideWhere(f => IsFormOf(f, ExplorerArgs));
        }

        internal void HideNotActiveExplorerForms(OBDELIXOlExplorerArguments ExplorerArgs)
        {
            HideWhere(f => IsFormOf(f, ExplorerArgs) && !f.Active);
        }

        internal void HideActiveExplorerForms(OBDELIXOlExplorerArguments ExplorerArgs)
        {
            HideWhere(f => IsFormOf(f, ExplorerArgs) && f.Active);
        }

        internal void HideInspectorForms(OBDELIXOlInspectorArguments InspectorArgs)
        {
            HideWhere(f => f.IsInspectorForm && f.outlookWindowHandle == InspectorArgs.InspectorWindowHandle);
        }

        internal void HideAllNotActiveForms()
        {
            HideWhere(f => !f.Active);
        }

        internal void HideAllForms()
        {
            HideWhere(f => true);
        }

        internal void HideFormsByEmulateWindowHandle(IntPtr EmulateWindowHandle)
        {
            HideWhere(f => EmulateWindowHandle != IntPtr.Zero && f.fEmulateWindow == EmulateWindowHandle);
        }

        internal void HideFormsByEmbededWindowHandle(IntPtr EmbededWindowHandle)
        {
            HideWhere(f => EmbededWindowHandle != IntPtr.Zero && f.fAppHandle == EmbededWindowHandle);
        }

        /// <summary>Hides the visible explorer forms and shows them again where the context allows.</summary>
        internal void ExplorerFormsHideShow()
        {
            owner.ExplorerFormsHideShow(this);
        }

        internal void DeleteExplorerForms(OBDELIXOlExplorerArguments ExplorerArgs)
        {
            DeleteWhere(f => IsFormOf(f, ExplorerArgs));
        }

        internal void DeleteNotCachedExplorerForms(OBDELIXOlExplorerArguments ExplorerArgs)
        {
            if (!Cached)
                DeleteExplorerForms(ExplorerArgs);
        }

        internal void DeleteInspectorForms(OBDELIXOlInspectorArguments InspectorArgs)
        {
            DeleteWhere(f => f.IsInspectorForm && f.outlookWindowHandle == InspectorArgs.InspectorWindowHandle);
        }

        internal void DeleteFormsForAbsentInspectors()
        {
            DeleteWhere(f => f.IsInspectorForm && !WindowsAPI.IsWindow(f.outlookWindowHandle));
        }

        internal void DeleteAllForms()
        {
            DeleteWhere(f => true);
        }

        internal void ChangeInspectorWindowHandle(IntPtr OldInspectorWindowHandle, IntPtr NewInspectorWindowHandle)
        {
            foreach (OBDELIXOlForm form in formInstances)
            {
                if (form.IsInspectorForm && form.outlookWindowHandle == OldInspectorWindowHandle)
                    form.outlookWindowHandle = NewInspectorWindowHandle;
            }
        }

        #endregion Form instances

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DeleteAllForms();
                owner = null;
            }
            base.Dispose(disposing);
        }
    }
}
