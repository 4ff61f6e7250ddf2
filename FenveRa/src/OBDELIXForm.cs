using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using FenveRa.Extensions;

namespace FenveRa
{
    /// <summary>
    /// A form embedded as a region of a host window. The host window is subclassed by an
    /// ObdelixAppWindow; the forms sharing one region are listed in an ObdelixContainer and drawn
    /// with their header by an ObdelixContainerPane.
    /// </summary>
    public class OBDELIXForm : Form
    {
        internal const string SizeKeyValue = "Size";
        internal const string StateKeyValue = "State";

        internal ObdelixAppWindow fAppWindow;
        internal AppWindowProperty fAppWindowProperty;
        internal ObdelixContainer fContainer;
        internal ObdelixContainerPane fContainerPane;
        internal ObdelixFormRegion FormRegion;
        internal OBDELIXWindowLayout fObdelixLayout = OBDELIXWindowLayout.Client;
        internal int fItemType;
        internal IntPtr fEmulateWindow = IntPtr.Zero;
        internal bool fInjected;
        internal int fSplitterStyle = 1;
        internal ObdelixInternalRegionState NeededRegionState = ObdelixInternalRegionState.ssUnknown;
        internal WindowsAPI.WINDOWPOS ScreenPos;
        internal ObdelixFormParam FormParam;
        private int userWidth;
        private int userHeight;

        public OBDELIXForm()
        {
            FormRegion = new ObdelixFormRegion(this);
            Globals.NewAppWindowProperty(ref fAppWindowProperty);
        }

        #region Region properties

        internal ObdelixAppWindow AppWindow { get { return fAppWindow; } }
        internal ObdelixContainer ContainerForm { get { return fContainer; } }
        internal ObdelixContainerPane ContainerPane { get { return fContainerPane; } }
        internal ObdelixTheme fTheme { get { return fContainerPane; } }
        internal OBDELIXWindowLayout ObdelixLayout { get { return fObdelixLayout; } }
        internal int ItemType { get { return fItemType; } }
        internal bool Injected { get { return fInjected; } }
        internal IntPtr HostHandle { get { return fAppWindowProperty.HostHandle; } }
        internal int HostVersion { get { return fAppWindowProperty.HostVersion; } }
        internal IntPtr ObdelixHandle { get { return Handle; } }
        internal OBDELIXInternalRegionBorderStyle RegionBorderStyle { get { return fAppWindowProperty.RegionBorder; } }
        internal bool CloseButtonOnHeader { get { return fAppWindowProperty.CloseButton; } }
        internal bool FSplitButtonVisible { get { return fAppWindowProperty.SplitterButton; } }
        internal int MinFormOnContainerWhenShowHeader { get { return fAppWindowProperty.AlwaysShowHeader ? 1 : 2; } }
        internal ObdelixSplitterDepth SplitterDepth { get { return new ObdelixSplitterDepth(4, 6); } }
        internal bool InstanceFocused { get { return ContainsFocus; } }
        internal bool OSCConnected { get { return FenveRaManager.Singleton != null && FenveRaManager.Singleton.SocialConnectorAddinConnected; } }
        internal Bitmap IconImage { get { return ShowIcon && Icon != null ? Icon.ToBitmap() : null; } }

        /// <summary>When set, the region keeps the form's own size instead of the user's.</summary>
        internal bool EnableSize { get; set; }

        internal int UserWidth
        {
            get { return userWidth > 0 ? userWidth : Width; }
            set { userWidth = value; }
        }

        internal int UserHeight
        {
            get { return userHeight > 0 ? userHeight : Height; }
            set { userHeight = value; }
        }

        internal ObdelixInternalRegionState DefaultRegionState { get { return ObdelixInternalRegionState.ssNormal; } }

        internal virtual bool IsClientLayout { get { return false; } }

        #endregion Region properties

        #region Layout tests

        private bool IsVerticalLayout
        {
            get
            {
                return fObdelixLayout == OBDELIXWindowLayout.Left || fObdelixLayout == OBDELIXWindowLayout.Right
                    || fObdelixLayout == OBDELIXWindowLayout.DockLeft || fObdelixLayout == OBDELIXWindowLayout.DockRight;
            }
        }

        internal bool IsDockLayout()
        {
            return fItemType == (int)ObdelixItemType.OlExplorerDock;
        }

        internal virtual bool IsInspector()
        {
            return false;
        }

        internal virtual bool IsSubstInspectorRegion()
        {
            return false;
        }

        /// <summary>Side regions of the reading pane from Outlook 2010 on negotiate their place with it.</summary>
        internal bool IsSupportAdjacentWindow()
        {
            return HostVersion >= (int)OBDELIXHostVersion.v2010 && fItemType == (int)ObdelixItemType.OlReadingPane && fObdelixLayout != OBDELIXWindowLayout.Client;
        }

        internal bool IsSplitterVisible()
        {
            return fSplitterStyle != 0 && fObdelixLayout != OBDELIXWindowLayout.Client && !IsClientLayout;
        }

        internal bool EnableMinimizeRegion()
        {
            return fObdelixLayout != OBDELIXWindowLayout.Client && !IsClientLayout;
        }

        internal bool EnableOverDragMinimizeEvent()
        {
            return EnableMinimizeRegion();
        }

        internal bool IsRedesignSupport(int version)
        {
            return version >= (int)OBDELIXHostVersion.v2007;
        }

        internal ObdelixVisualStyle GetVisualStyle()
        {
            return HostVersion >= (int)OBDELIXHostVersion.v2007 ? ObdelixVisualStyle.Office2007Plus : default(ObdelixVisualStyle);
        }

        internal ObdelixInternalRegionState GetDefaultRegionState()
        {
            return DefaultRegionState;
        }

        /// <summary>Hiding a region needs the splitter button that brings it back.</summary>
        internal bool IsRegionStateAllowed(ObdelixInternalRegionState state)
        {
            return state != ObdelixInternalRegionState.ssHidden || FSplitButtonVisible;
        }

        /// <summary>True when a size (x, y) breaks the form's minimum or maximum size.</summary>
        internal bool VerifyConstraints(Point size)
        {
            return (MinimumSize.Width > 0 && size.X < MinimumSize.Width) || (MinimumSize.Height > 0 && size.Y < MinimumSize.Height)
                || (MaximumSize.Width > 0 && size.X > MaximumSize.Width) || (MaximumSize.Height > 0 && size.Y > MaximumSize.Height);
        }

        #endregion Layout tests

        #region Size and state

        internal void GetUserSize(ref int size)
        {
            size = IsVerticalLayout ? UserWidth : UserHeight;
        }

        internal void SetUserSize(int size)
        {
            if (IsVerticalLayout)
                UserWidth = size;
            else
                UserHeight = size;
        }

        internal void SetFormRegionState(ObdelixInternalRegionState state)
        {
            FormRegion.State = state;
            FormRegion.Store(FormRegion.Size, state);
        }

        internal virtual string ObdelixLayoutKey()
        {
            return "Form_" + fItemType + "_" + (int)fObdelixLayout;
        }

        internal RegistryKey ObdelixRegistryKey()
        {
            return FenveRaManager.ObdelixRegistryKey();
        }

        internal RegistryKey ObdelixLocalRegistryKey()
        {
            return FenveRaManager.Singleton != null ? FenveRaManager.Singleton.ObdelixLocalRegistryKey() : null;
        }

        #endregion Size and state

        #region Embedding

        internal void InitProperties(AppWindowProperty property)
        {
            fAppWindowProperty = property;
            fItemType = property.ItemType;
            fObdelixLayout = (OBDELIXWindowLayout)property.Layout;
            fEmulateWindow = property.EmulateWindowHandle;
            fSplitterStyle = property.Splitter == 0 && IsClientLayout ? 0 : 1;
            if (!string.IsNullOrEmpty(property.Caption))
                Text = property.Caption;
        }

        internal void InitFormParamStructure()
        {
            FormParam.FormHandle = Handle;
            FormParam.ItemType = fItemType;
            FormParam.Layout = fObdelixLayout;
            FormParam.Caption = Text;
            if (fAppWindow != null)
            {
                FormParam.AppHandle = fAppWindow.Handle;
                FormParam.MainPos = fAppWindow.MainPos;
            }
        }

        /// <summary>
        /// Subclasses the host window (the emulated one when set), builds the container and its
        /// pane, announces the form to the other forms of the region and shows it.
        /// </summary>
        internal void ShowInternal()
        {
            IntPtr target = fEmulateWindow != IntPtr.Zero ? fEmulateWindow : fAppWindowProperty.WindowHandle;
            if (target == IntPtr.Zero)
                return;
            if (fAppWindow == null)
                fAppWindow = new ObdelixAppWindow(this);
            if (fAppWindow.Handle != target || !fAppWindow.CurrentProcEqualMyNewProc())
            {
                fAppWindow.Handle = target;
                fAppWindow.SetCurrentProcToOldWindowProc();
                fAppWindow.SetNewWindowProc();
            }
            fAppWindow.InitMainPos();
            TopLevel = false;
            FormBorderStyle = FormBorderStyle.None;
            if (fContainer == null)
                fContainer = new ObdelixContainer(this);
            if (fContainerPane == null)
            {
                fContainerPane = new ObdelixContainerPane(fContainer);
                fContainerPane.Initialize(HostVersion, fItemType, HostHandle);
            }
            FormRegion.Initialize();
            WindowsAPI.SetParent(fContainerPane.ObdelixHandle, fAppWindow.Parent);
            WindowsAPI.SetParent(Handle, fContainerPane.ObdelixHandle);
            InitFormParamStructure();
            IntPtr param = ObdelixMarshal.NewPtr(FormParam);
            try
            {
                WindowsAPI.SendMessage(target, (int)SubclassMessages.msgAddForm, IntPtr.Zero, param);
            }
            finally
            {
                Marshal.FreeHGlobal(param);
            }
            fContainerPane.Show();
            ShowOnTop(true);
        }

        /// <summary>Takes the form out of its region and gives the host window its procedure back.</summary>
        internal virtual void HideByManager()
        {
            if (fAppWindow != null && fAppWindow.Handle != IntPtr.Zero)
            {
                InitFormParamStructure();
                IntPtr param = ObdelixMarshal.NewPtr(FormParam);
                try
                {
                    WindowsAPI.SendMessage(fAppWindow.Handle, (int)SubclassMessages.msgDeleteForm, IntPtr.Zero, param);
                }
                finally
                {
                    Marshal.FreeHGlobal(param);
                }
                fAppWindow.RestoreWndProc();
            }
            ReleaseFloating();
            SetVisibleCore(false);
            if (fContainerPane != null)
                fContainerPane.Hide();
            if (fContainer != null)
                fContainer.ClearListForm();
            fInjected = false;
        }

        internal void ShowOnTop(bool refresh = false)
        {
            SetVisibleCore(true);
            BringToFront();
            if (refresh && fAppWindow != null)
                fAppWindow.ObdelixRefresh();
        }

        /// <summary>Puts the form under the other forms of its region; it stays embedded.</summary>
        internal void HideOfTop()
        {
            SendToBack();
        }

        internal void ReleaseFloating()
        {
            if (fContainerPane != null && fContainerPane.FloatingFormHandle == Handle)
                fContainerPane.FloatingFormHandle = IntPtr.Zero;
        }

        /// <summary>Makes the form at index of the region the one on top.</summary>
        internal void ObdelixExtract(int index)
        {
            if (fContainer == null || index < 0 || index >= fContainer.Count)
                return;
            if (((ObdelixContainerForm)fContainer[index]).Param.FormHandle == Handle)
                ShowOnTop(true);
            else
                HideOfTop();
        }

        internal virtual void UpdateDockLayout(bool expanded = true)
        {
            if (fAppWindow != null)
                fAppWindow.ObdelixRefresh();
        }

        internal void UpdateRegion(IntPtr wParam, IntPtr lParam)
        {
            Invalidate(true);
        }

        internal void DoResize()
        {
            if (fContainerPane != null)
                Bounds = fContainerPane.ClientRectangle;
        }

        internal void PostRefresh()
        {
            if (fAppWindow != null)
                WindowsAPI.PostMessage(fAppWindow.Handle, (int)SubclassMessages.msgContainerRefresh,
                    (IntPtr)((int)fObdelixLayout | (int)ObdelixRefreshKind.LighReset), Handle);
        }

        #endregion Embedding

        /// <summary>
        /// Gives the region the form's caption. Floating over a minimized region is not offered
        /// (msgSupportMinimize goes unanswered), so the region extracts the form instead.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == (int)SubclassMessages.msgGetCaption && m.LParam != IntPtr.Zero)
            {
                ObdelixCaption caption = new ObdelixCaption();
                caption.Text = Text;
                Marshal.StructureToPtr(caption, m.LParam, false);
                m.Result = (IntPtr)SubclassMessages.resOk;
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (fContainerPane != null)
                {
                    fContainerPane.Dispose();
                    fContainerPane = null;
                }
                if (fContainer != null)
                {
                    fContainer.Dispose();
                    fContainer = null;
                }
                if (fAppWindow != null)
                {
                    fAppWindow.Dispose();
                    fAppWindow = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
