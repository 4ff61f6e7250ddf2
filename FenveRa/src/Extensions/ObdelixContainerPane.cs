/*
 * Runs a child-window pane beside a host application window. The pane shows a header, gallery
 * items and buttons for the forms in an ObdelixContainer, and moves those forms between normal,
 * minimized, hidden and floating states. WndProc routes mouse messages to Wm* handlers, which
 * hit-test fMainParts inside BeginUpdate/EndUpdate; the outermost EndUpdate posts WM_PAINT when
 * fCanvasChanged is set. OnPaint calls PaintTo, which rebuilds the cached fPaneBitmap through
 * PaintBitmap only while it is dirty. RecalcScreenPosition splits the app window's MainPos into
 * ScreenPos, which DoResize applies later, and uses up the pending splitter offset.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Collections;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;

namespace FenveRa.Extensions
{
    /// <summary>
    /// The pane window itself. Its owner form comes from the container passed to the constructor,
    /// and many layout members read that owner's region state, layout and user sizes.
    /// </summary>
    internal class ObdelixContainerPane : ObdelixTheme
    {
        /// <summary>
        /// Mouse-move messages with only the left button held are counted in DelayBeforeDrag, and
        /// dragging starts once the count exceeds this value. Starting from zero, moves one to six
        /// only increment the counter and the seventh calls DoActionDraggingForm. WmLButtonUp
        /// resets the counter to zero.
        /// </summary>
        private const int MaxDelayBeforeDrag = 5;
        private int DelayBeforeDrag;
        /// <summary>
        /// True while a TME_LEAVE request from WmMouseMove is outstanding, so TrackMouseEvent is
        /// called once per entry. WmMouseLeave clears it.
        /// </summary>
        private bool fIsMouseTracking;
        /// <summary>
        /// Client coordinates of the last WM_LBUTTONDOWN. WmMouseMove subtracts them from the
        /// current position to get the drag offset.
        /// </summary>
        private Point fDragMousePos = new Point(0,0);
        /// <summary>
        /// The part under the cursor, set by the mouse handlers after each FindPart hit test.
        /// </summary>
        private ObdelixPanePart fSelectedPart;
        private ObdelixContainer fContainer;
        /// <summary>
        /// The owning form. ObdelixControl is read from the container's Owner in the constructor, and
        /// many members assume it is present.
        /// </summary>
        private OBDELIXForm fObdelixControl;
        /// <summary>
        /// Handle of the form currently shown floating from this pane, or zero. Code tests it with
        /// (int) &gt; 0 before sending hide messages or reordering windows.
        /// </summary>
        private IntPtr fFloatingFormHandle = IntPtr.Zero;
        /// <summary>
        /// Form handle that drag-over data is sent to. It is the form behind the gallery item under
        /// the cursor, the owner's handle for an item index outside the container, or zero when the
        /// cursor is not over a gallery item. Only the DragSelectedPart setter writes it.
        /// </summary>
        private IntPtr tempFormHandle = IntPtr.Zero;
        private ObdelixPanePart fDragSelectedPart;
        private bool fVisible;
        private ObdelixAppWindow fAppWindow;
        /// <summary>
        /// Cache for Handle, filled on the first read of ObdelixHandle.
        /// </summary>
        private IntPtr obdelixHandle = IntPtr.Zero;
        private ObdelixSplitterRuler fSplitterRuler;
        /// <summary>
        /// Pending splitter drag offset in pixels. Layout code adds it to the user size and then
        /// resets it, so each offset is applied once.
        /// </summary>
        protected Point fSplitterMove = new Point(0,0);
        /// <summary>
        /// Exists only while a form is being dragged out of the pane. It is disposed when the drag
        /// stops, on WM_CAPTURECHANGED, and when creating or feeding it throws.
        /// </summary>
        private ObdelixRegionDragContainer dragContainer;
        private ObdelixHighLightController fHighlightController;
        private ObdelixTaskPanePreset fPreset;
        /// <summary>
        /// Header height before DPI scaling; the HeaderHeight getter scales it.
        /// </summary>
        private int fHeaderHeight;
        private string fTaskCaption;
        /// <summary>
        /// Set while RecreateParts or ContainerRefresh rebuilds the parts, so WmSetCursor does not
        /// hit-test parts that are half laid out.
        /// </summary>
        private bool fUpdating;
        /// <summary>
        /// Nesting depth of BeginUpdate calls. EndUpdate posts the repaint only when the depth
        /// returns to zero.
        /// </summary>
        private int fUpdateCount;
        /// <summary>
        /// Dirty flag for fPaneBitmap. CanvasChanged sets it, PaintBitmap redraws the bitmap while
        /// it is set, and PaintTo clears it after a blit.
        /// </summary>
        private bool fCanvasChanged;
        /// <summary>
        /// Forces the next DoResize to reposition the window even when its bounds already match
        /// ScreenPos.
        /// </summary>
        private bool fNeedResize;
        /// <summary>
        /// Fallback splitter depths, used when the pane has no owner form.
        /// </summary>
        private ObdelixSplitterDepth fSplitterDepth = new ObdelixSplitterDepth(4, 6);
        private Bitmap fSkinResourceBitmap;
        private Bitmap fGradientBitmap;
        /// <summary>
        /// Serializes PaintTo. The PaintMutex property creates it lazily.
        /// </summary>
        private Mutex fPaintMutex;
        private DropTarget dropTarget;
        protected ObdelixPanePart fMainParts;
        /// <summary>
        /// Off-screen image of the whole pane, sized to the window. DrawPaneText also samples
        /// background colors from it.
        /// </summary>
        protected Bitmap fPaneBitmap;
        internal bool fIsInspector;
        internal bool fNewDesign;
        internal bool fNeedDockUpdate;
        internal bool fHighlighted;
        /// <summary>
        /// Target bounds of the pane in the parent's client coordinates. RecalcScreenPosition fills
        /// it, DoResize applies it, and ShowFormFloating uses it as its starting position.
        /// </summary>
        internal WindowsAPI.WINDOWPOS ScreenPos;
        internal ObdelixContextMenu ListControl;
        /// <summary>
        /// Index of the first gallery item shown. It is written through StartIndex, which keeps it
        /// within the container.
        /// </summary>
        internal int fStartIndex;
        internal ObdelixAppWindowController fAppController;
        /// <summary>
        /// OLE data object held from OleDragEnter until OleDragLeave or OleDrop clears it.
        /// </summary>
        private Object dropObject;

        /// <summary>
        /// Switching to a different part puts the previous one back to isUp. The new part's state
        /// is left for the caller to set, and assigning the same part again does nothing.
        /// </summary>
        internal ObdelixPanePart SelectedPart
        {
            get { return fSelectedPart; }
            set
            {
                if (fSelectedPart != value)
                {
                    if (fSelectedPart != null) fSelectedPart.State = ObdelixTaskPaneButtonState.isUp;
                    fSelectedPart = value;
                }
            }
        }
        /// <summary>
        /// Ignores values outside 0..Count-1 and does nothing while PaneItems is null; with three
        /// items, 3 or -1 leave the index unchanged. An accepted value lays out the parts again and
        /// paints at once.
        /// </summary>
        internal int StartIndex
        {
            get { return fStartIndex; }
            set
            {
                ArrayList paneItems = PaneItems;
                if (paneItems != null)
                {
                    if (value < 0) return;
                    if (value > paneItems.Count - 1) return;
                    fStartIndex = value;
                    if (fMainParts != null)
                    {
                        // Assigns the parts their own current bounds again, which runs the Bounds
                        // setter after fStartIndex has changed.
                        fMainParts.Bounds = fMainParts.fBounds;
                        CanvasChanged();
                        // Paints synchronously instead of posting WM_PAINT. OnPaint ignores the
                        // event arguments and draws into the whole window DC, so an empty clip
                        // rectangle is enough.
                        Graphics fGraphics = Graphics.FromHwnd(Handle);
                        OnPaint(new PaintEventArgs(fGraphics, new Rectangle()));
                        fGraphics.Dispose();
                    }
                }
            }
        }
        internal OBDELIXForm ObdelixControl { get { return fObdelixControl; } }
        internal ObdelixAppWindow AppWindow { get { return fAppWindow; } }
        /// <summary>
        /// Reading Handle creates the window handle if it does not exist yet. The result is cached
        /// on first use.
        /// </summary>
        internal IntPtr ObdelixHandle
        {
            get
            {
                if (obdelixHandle == IntPtr.Zero)
                    obdelixHandle = Handle;
                return obdelixHandle;
            }
        }

        /// <summary>
        /// The floating form is replaced under a window-update lock on the host. The old form is
        /// sent msgHideFloating, the app window is repainted and re-enabled, and all parts return
        /// to isUp. The app window is then disabled while the new form is shown. The lock is lifted
        /// in finally even if a handler throws, and setting the current value does nothing.
        /// </summary>
        internal IntPtr FloatingFormHandle
        {
            get { return fFloatingFormHandle; }
            set
            {
                if (fFloatingFormHandle != value)
                {
                    ObdelixLockWindowUpdate(HostHandle);
                    try
                    {
                        if ((int)fFloatingFormHandle > 0)
                        {
                            SubclassMessages.msgHideFloating.SendMessage(fFloatingFormHandle, IntPtr.Zero, IntPtr.Zero);
                            Utils.PaintAll(ObdelixControl.AppWindow.Handle);
                            HostEnableWindow(true);
                            // BeginUpdate/EndUpdate wrap the reset so the dirty canvas is
                            // repainted by one posted WM_PAINT once the update ends.
                            BeginUpdate();
                            fMainParts.ResetState(ObdelixTaskPaneButtonState.isUp, null, true);
                            CanvasChanged();
                            EndUpdate();
                        }
                        // A zero value only hides the old form, which is how callers close the
                        // floating form.
                        if ((int)value > 0)
                        {
                            HostEnableWindow(false);
                            // If the form refuses to float, the field is cleared and the setter
                            // returns. The host is enabled again, and the earlier form is
                            // already hidden.
                            if (!ShowFormFloating(value))
                            {
                                fFloatingFormHandle = IntPtr.Zero;
                                HostEnableWindow(true);
                                return;
                            }
                        }
                        fFloatingFormHandle = value;
                    }
                    finally
                    {
                        ObdelixLockWindowUpdate(IntPtr.Zero);
                    }
                }
            }
        }
        /// <summary>
        /// Looks up the target form once per change of part, so DoDragOver can test tempFormHandle
        /// without repeating the lookup on every drag-over message.
        /// </summary>
        internal ObdelixPanePart DragSelectedPart
        {
            get { return fDragSelectedPart; }
            set
            {
                if (fDragSelectedPart != value)
                {
                    fDragSelectedPart = value;
                    if (fDragSelectedPart == null) tempFormHandle = IntPtr.Zero;
                    else
                        if (fDragSelectedPart is ObdelixPanePartGalleryItem)
                    {
                        int itemIndex = (fDragSelectedPart as ObdelixPanePartGalleryItem).IndexOf();
                        ObdelixContainerForm fContainerForm = null;
                        if (GetPaneItem(itemIndex, ref fContainerForm))
                            tempFormHandle = fContainerForm.Param.FormHandle;
                        else tempFormHandle = fObdelixControl.ObdelixHandle;
                    }
                    else tempFormHandle = IntPtr.Zero;
                }
            }
        }
        internal ObdelixRegionDragContainer DragContainer { get { return dragContainer; } }
        internal ObdelixContainer ContainerForm { get { return fContainer; } }
        /// <summary>
        /// Hides the inherited Visible behind a tracked flag. A change calls Show or Hide, which
        /// also keep fVisible in step when they are called directly.
        /// </summary>
        internal bool Visible
        {
            get { return fVisible; }
            set
            {
                if (fVisible != value) 
                {
                    fVisible = value;
                    if (value) Show();
                    else Hide();
                }
            }
        }
        /// <summary>
        /// Falls back to Left when there is no owner form.
        /// </summary>
        internal OBDELIXWindowLayout FormLayout
        {
            get
            {
                if (fObdelixControl != null) return ObdelixControl.ObdelixLayout;
                return OBDELIXWindowLayout.Left;
            }
        }
        internal ObdelixItemType FormItemType
        {
            get
            {
                if (fObdelixControl != null) return (ObdelixItemType)fObdelixControl.ItemType;
                return ObdelixItemType.OlUnknown;
            }
        }
        /// <summary>
        /// Only a minimized pane in a left or right layout, docked or not, is laid out vertically.
        /// Every other case, including any pane in the normal state, is horizontal.
        /// </summary>
        internal ObdelixPaneLayout PaneLayout
        {
            get
            {
                ObdelixPaneLayout result = ObdelixPaneLayout.plHorizontal;
                if (ObdelixControl != null && IsMinimizedState())
                {
                        OBDELIXWindowLayout FormLayout = ObdelixControl.ObdelixLayout;
                        switch (FormLayout)
                        {
                            case OBDELIXWindowLayout.Left:
                            case OBDELIXWindowLayout.Right:
                            case OBDELIXWindowLayout.DockLeft:
                            case OBDELIXWindowLayout.DockRight:
                                result = ObdelixPaneLayout.plVertical;
                                break;
                            case OBDELIXWindowLayout.Top:
                            case OBDELIXWindowLayout.Bottom:
                            case OBDELIXWindowLayout.DockTop:
                            case OBDELIXWindowLayout.DockBottom:
                                result = ObdelixPaneLayout.plHorizontal;
                                break;
                        }
                }
                return result;
            }
        }
        internal ArrayList PaneItems { get { return fContainer; } }
        /// <summary>
        /// Only a change of preset updates the header height: 19 for tpsDefault and 26 for tpsXP,
        /// both before DPI scaling.
        /// </summary>
        internal ObdelixTaskPanePreset Preset
        {
            get { return fPreset; }
            set
            {
                if (fPreset != value)
                {
                    fPreset = value;
                    switch (fPreset)
                    {
                        case ObdelixTaskPanePreset.tpsDefault:
                            HeaderHeight = 19;
                            break;
                        case ObdelixTaskPanePreset.tpsXP:
                            HeaderHeight = 26;
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Stores the unscaled value and returns it scaled by DPIratio, raised to HeaderHeightMin.
        /// Example: 19 at DPIratio 1.5 gives Math.Round(28.5) = 28 by round-half-to-even. A
        /// minimized tpsDefault pane has a minimum of Math.Round(30) = 30, so it returns 30.
        /// </summary>
        internal virtual int HeaderHeight
        {
            get
            {
                int result = (int)Math.Round(fHeaderHeight * DPIratio);
                if (result < HeaderHeightMin) result = HeaderHeightMin;
                return result;
            }
            set
            {
                // The setter never stores less than 15.
                if (value < 15) value = 15;
                if (fHeaderHeight != value)
                    fHeaderHeight = value;
            }
        }
        /// <summary>
        /// A minimum applies only to a minimized pane with the tpsDefault preset. Otherwise it is
        /// 0, which never raises the header height.
        /// </summary>
        internal int HeaderHeightMin
        {
            get
            {
                if (Preset == ObdelixTaskPanePreset.tpsDefault && IsMinimizedState())
                    return (int)Math.Round(20 * DPIratio);
                return 0;
            }
        }
        internal virtual int ScaledButtonHeight { get { return 17; } }
        internal virtual int TaskButtonHeight { get { return (int)Math.Round(17 * DPIratio); } }
        internal virtual int TaskButtonWidth { get { return (int)Math.Round(17 * DPIratio); } }
        internal virtual int TaskButtonOffset { get { return 4; } }
        internal int TaskIconHeight { get { return (int)Math.Round(16 * DPIratio); } }
        internal int TaskIconWidth { get { return (int)Math.Round(16 * DPIratio); } }
        /// <summary>
        /// At 100% the height is 22. At any other scale it is 22 × DPIratio × 0.92, rounded; for
        /// example 1.25 gives Math.Round(25.3) = 25.
        /// </summary>
        internal virtual int TaskMenuItemHeight
        {
            get
            {
                int result;
                // Compares the ratio as a whole percentage, so a value such as 1.0000001 still
                // counts as 100%.
                if ((int)Math.Round(DPIratio * 100) != 100)
                    result = (int)Math.Round(22 * DPIratio * 0.92);
                else result = 22;
                return result;
            }
        }
        internal virtual OBDELIXRect PaneOffset { get { return new OBDELIXRect(0, 0, 0, 0); } }
        /// <summary>
        /// A changed caption marks the canvas dirty and posts WM_PAINT, so the caption appears on
        /// the next pass of the message loop.
        /// </summary>
        internal string TaskCaption
        {
            get { return fTaskCaption; }
            set
            {
                if (value != fTaskCaption)
                {
                    fTaskCaption = value;
                    CanvasChanged();
                    WindowsAPI.PostMessage(Handle, (int)WindowsAPI.WindowsMessages.WM_PAINT, IntPtr.Zero, IntPtr.Zero);
                }
            }
        }
        internal virtual IntPtr PositionInZOrder { get { return IntPtr.Zero; } }
        /// <summary>
        /// The owner's depths take precedence; fSplitterDepth is used only when there is no owner.
        /// </summary>
        internal virtual ObdelixSplitterDepth SplitterDepth
        {
            get
            {
                if (fObdelixControl != null)
                    return fObdelixControl.SplitterDepth;
                return fSplitterDepth;
            }
        }
        internal Point SplitterMove { get { return fSplitterMove; } }
        /// <summary>
        /// Gives 1 for FixedSingle, and 0 for None, for any other style or when there is no owner.
        /// </summary>
        internal int RegionBorderSize
        {
            get
            {
                int result = 0;
                if (fObdelixControl != null)
                    switch (fObdelixControl.RegionBorderStyle)
                    {
                        case OBDELIXInternalRegionBorderStyle.None:
                            result = 0;
                            break;
                        case OBDELIXInternalRegionBorderStyle.FixedSingle:
                            result = 1;
                            break;
                    }
                return result;
            }
        }
        /// <summary>
        /// The getter reports the owner's width plus the normal splitter depth. The setter removes
        /// the depth again outside dock layouts and writes only when the owner's EnableSize is
        /// false. Example with a depth of 4: an owner width of 200 reads as 204, and writing 204 in
        /// a non-dock layout stores 200.
        /// </summary>
        internal int UserWidth
        {
            get
            {
                if (fObdelixControl != null)
                {
                    return fObdelixControl.UserWidth + SplitterDepth.Normal;
                }
                return 0;
            }
            set
            {
                if (fObdelixControl != null)
                {
                    int depth = 0;
                    if (!fObdelixControl.IsDockLayout())
                    {
                        depth = SplitterDepth.Normal;
                    }
                    if (!fObdelixControl.EnableSize)
                        fObdelixControl.UserWidth = value - depth;
                }
            }
        }
        /// <summary>
        /// Height counterpart of UserWidth. The same splitter depth is added on read and removed on
        /// write outside dock layouts.
        /// </summary>
        internal int UserHeight
        {
            get
            {
                if (fObdelixControl != null)
                {
                    return fObdelixControl.UserHeight + SplitterDepth.Normal;
                }
                return 0;
            }
            set
            {
                if (fObdelixControl != null)
                {
                    int depth = 0;
                    if (!fObdelixControl.IsDockLayout())
                    {
                        depth = SplitterDepth.Normal;
                    }
                    if (!fObdelixControl.EnableSize)
                        fObdelixControl.UserHeight = value - depth;
                }
            }
        }
        /// <summary>
        /// Repaints straight into the window DC when the window is visible, instead of waiting for
        /// a posted WM_PAINT.
        /// </summary>
        internal bool Highlighted
        {
            get { return fHighlighted; }
            set
            {
                if (fHighlighted != value)
                {
                    fHighlighted = value;
                    CanvasChanged();
                    if (WindowsAPI.IsWindowVisible(ObdelixHandle))
                    {
                        IntPtr dc = WindowsAPI.GetWindowDC(ObdelixHandle);
                        PaintTo(dc, 0, 0);
                        WindowsAPI.ReleaseDC(ObdelixHandle, dc);
                    }
                }
            }
        }
        /// <summary>
        /// Unnamed mutex, not initially owned, shared by all PaintTo calls on this pane.
        /// </summary>
        internal Mutex PaintMutex
        {
            get
            {
                if (fPaintMutex == null)
                {
                    fPaintMutex = new Mutex(false);
                }
                return fPaintMutex;
            }
        }
        /// <summary>
        /// On first use, loads the skin image matching ThemeIndex from the assembly's embedded
        /// resources, falling back to the default name for indices not listed. The bitmap stays
        /// cached until DoThemeChanged or Dispose drops it, so a theme change needs that reset to
        /// pick up a new file.
        /// </summary>
        internal Bitmap SkinResourceBitmap
        {
            get
            {
                string bitmapName = "Skin2010silver.png";
                if (fSkinResourceBitmap == null)
                {
                    switch (ThemeIndex)
                    {
                        case ThemeColorIndex.Office2007_Blue:
                            bitmapName = "Skin2007blue.png";
                            break;
                        case ThemeColorIndex.Office2007_Silver:
                            bitmapName = "Skin2007silver.png";
                            break;
                        case ThemeColorIndex.Office2007_Black:
                            bitmapName = "Skin2007black.png";
                            break;
                        case ThemeColorIndex.Office2010_Blue:
                            bitmapName = "Skin2010blue.png";
                            break;
                        case ThemeColorIndex.Office2010_Silver:
                            bitmapName = "Skin2010silver.png";
                            break;
                        case ThemeColorIndex.Office2010_Black:
                            bitmapName = "Skin2010black.png";
                            break;
                        case ThemeColorIndex.Office2013_White:
                        case ThemeColorIndex.Office2013_LightGray:
                        case ThemeColorIndex.Office2013_DarkGray:
                            bitmapName = "Skin2013silver.png";
                            break;
                    }
                    Assembly myAssembly = Assembly.GetExecutingAssembly();
                    // The manifest resource name is the resource path and the file name joined by
                    // a dot.
                    System.IO.Stream myStream = myAssembly.GetManifestResourceStream(Utils.GetResourcePath() + @"." + bitmapName);
                    fSkinResourceBitmap = new Bitmap(myStream);
                }
                return fSkinResourceBitmap;
            }
        }
        internal bool NewDesign { get { return fNewDesign; } }

        /// <summary>
        /// The container's Owner must be set, because the owner's AppWindow is read before any null
        /// check. fPreset is assigned directly so the Preset setter does not run here; Initialize
        /// picks the final preset later.
        /// </summary>
        public ObdelixContainerPane(ObdelixContainer AContainer)
        {
            fPreset = ObdelixTaskPanePreset.tpsDefault;
            HeaderHeight = 19;
            Text = "ObdelixTaskPane";
            fNewDesign = false;
            fNeedDockUpdate = false;
            fTaskCaption = "";
            fUpdateCount = 0;
            fStartIndex = 0;
            fContainer = AContainer;
            fVisible = false;
            fCanvasChanged = true;
            fObdelixControl = AContainer.Owner;
            // fObdelixControl is dereferenced here before the null check below, so the container must
            // have an owner.
            fAppWindow = fObdelixControl.AppWindow;
            fAppController = new ObdelixAppWindowController(fAppWindow, this);
            // Drag-over handling is wired only when the owner enables it. Otherwise DoDragOver and
            // DoDragDrop never run.
            if (fObdelixControl != null)
                if (fObdelixControl.EnableOverDragMinimizeEvent())
                {
                    dropTarget = new DropTarget(this);
                    DragOver += new DragEventHandler(DoDragOver);
                    DragDrop += new DragEventHandler(DoDragDrop);
                }
            TaskCaption = string.Empty;
            ForeColor = Color.Black;
            ListControl = new ObdelixContextMenu(this);
            ListControl.MenuItems.Clear();
            // The root part is created after the list menu and before the highlight controller.
            fMainParts = CreatePainter();
            fHighlightController = new ObdelixHighLightController(this);
        }

        /// <summary>
        /// Assigns the style instead of adding to it. The pane is created as a plain child window
        /// that clips its siblings, whatever style bits the base class set.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
            CreateParams cp = base.CreateParams;
            cp.Style = unchecked((int)WindowsAPI.WindowStyles.WS_CHILD | (int)WindowsAPI.WindowStyles.WS_CLIPSIBLINGS);
            return cp;
            }
        }
        /// <summary>
        /// Chooses the preset from the host version: versions before v2003 get tpsDefault and the
        /// rest get tpsXP, which also sets the unscaled header height. The pane font is made bold
        /// while keeping its other style flags.
        /// </summary>
        internal override void Initialize(int AppVersion, int ItemType, IntPtr AHostHandle)
        {
            base.Initialize(AppVersion, ItemType, AHostHandle);
            if (this.AppVersion < OBDELIXHostVersion.v2003)
                Preset = ObdelixTaskPanePreset.tpsDefault;
            else
                Preset = ObdelixTaskPanePreset.tpsXP;
            Font = new Font(Font, Font.Style | FontStyle.Bold);
            fIsInspector = false;
            if (fObdelixControl != null) fIsInspector = fObdelixControl.IsInspector();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Each owned resource is released and its field set to null, so a repeated call does not
        /// release the same object twice.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (fAppController != null)
            {
                fAppController.Dispose();
                fAppController = null;
            }
            if (fHighlightController != null)
            {
                fHighlightController.Dispose();
                fHighlightController = null;
            }
            if (dropTarget != null)
            {
                dropTarget.Dispose();
                dropTarget = null;
            }
            if (fMainParts != null)
            {
                fMainParts.Dispose();
                fMainParts = null;
            }
            if (fPaneBitmap != null)
            {
                fPaneBitmap.Dispose();
                fPaneBitmap = null;
            }
            if (fGradientBitmap != null)
            {
                fGradientBitmap.Dispose();
                fGradientBitmap = null;
            }
            if (fSkinResourceBitmap != null)
            {
                fSkinResourceBitmap.Dispose();
                fSkinResourceBitmap = null;
            }
            if (ListControl != null)
            {
                ListControl.MenuItems.Clear();
                ListControl.Dispose();
                ListControl = null;
            }
            if (fPaintMutex != null)
            {
                fPaintMutex.Close();
                fPaintMutex = null;
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Creates the root part that lays out and paints all child parts.
        /// </summary>
        private ObdelixPanePart CreatePainter()
        {
            return new ObdelixPanePartMain(this, null, 0);
        }
        /// <summary>
        /// Creates the ruler only if none exists. WmLButtonUp disposes it when the button is
        /// released, so each press uses its own ruler.
        /// </summary>
        internal void CreateSplitterRuler(Rectangle SplitBounds)
        {
            if (fSplitterRuler == null)
            {
                fSplitterRuler = new ObdelixSplitterRuler(this, SplitBounds);
            }
        }
        /// <summary>
        /// Reparents the pane under the app window's parent and places it in the z-order when a
        /// position is given. It shows the pane only if it is not already visible, and marks the
        /// canvas dirty for the first paint.
        /// </summary>
        public void Show()
        {
            WindowsAPI.SetParent(ObdelixHandle, fObdelixControl.AppWindow.Parent);
            if(PositionInZOrder != IntPtr.Zero)
            {
            	WindowsAPI.SetWindowPosAndRestoreStyle(ObdelixHandle, PositionInZOrder, 0, 0, 0, 0, (int)WindowsAPI.WindowPosFlags.SWP_NOMOVE | (int)WindowsAPI.WindowPosFlags.SWP_NOSIZE | (int)WindowsAPI.WindowPosFlags.SWP_NOACTIVATE);
            }
            if (!WindowsAPI.IsWindowVisible(Handle))
            {
                base.Visible = true;
                fVisible = true;
                CanvasChanged();
            }
        }
        /// <summary>
        /// SetParent with a zero parent detaches the pane from the host. The highlight flag is
        /// cleared without a repaint because the window is hidden.
        /// </summary>
        public void Hide()
        {
            base.Visible = false;
            fVisible = false;
            WindowsAPI.SetParent(ObdelixHandle, IntPtr.Zero);
            fHighlighted = false;
        }
        /// <summary>
        /// Rebuilds fPaneBitmap only when the canvas is dirty or the bitmap is missing; zero or
        /// negative sizes leave everything untouched. The background rectangle uses the window's
        /// Width and Height, which match AWidth and AHeight when PaintTo is the caller.
        /// </summary>
        internal void PaintBitmap(int AWidth, int AHeight)
        {
            if (AWidth <= 0 || AHeight <= 0) return;
            if (fCanvasChanged || (fPaneBitmap == null))
            {
                if (fPaneBitmap != null)
                {
                    fPaneBitmap.Dispose();
                    fPaneBitmap = null;
                }
                Rectangle rect = new Rectangle(0, 0, Width, Height);
                fPaneBitmap = new Bitmap(AWidth, AHeight);
                Graphics fGraphics = Graphics.FromImage(fPaneBitmap);
                try
                {
                    // tpsXP fills with the themed window background and tpsDefault with the system
                    // control color; the parts then draw over it.
                    switch (Preset)
                    {
                        case ObdelixTaskPanePreset.tpsXP:
                            DrawBackGround(fGraphics, rect, DrawMode.drwThemed);
                            break;
                        case ObdelixTaskPanePreset.tpsDefault:
                            DrawBackGround(fGraphics, rect, DrawMode.drwSimple);
                            break;
                    }
                    if (fMainParts != null)
                    {
                        fMainParts.Paint(fGraphics);
                    }
                }
                finally
                {
                    fGraphics.Dispose();
                }
            }
        }
        /// <summary>
        /// Waits up to 2000 ms for the paint mutex. On timeout nothing is drawn and the canvas
        /// stays dirty for the next call. Otherwise the bitmap is refreshed, the parts receive the
        /// paint region and origin, the region becomes the clip, and the bitmap is copied to destDC
        /// at X, Y.
        /// </summary>
        internal void PaintTo(IntPtr destDC, int X, int Y)
        {
            if (PaintMutex.WaitOne(2000, false))
            {
                if (destDC != IntPtr.Zero)
                {
                    Rectangle rect = new Rectangle(X, Y, Width, Height);
                    if ((rect.Width > 0) && (rect.Height > 0))
                    {
                        Region rgn = new Region(rect);
                        Graphics fGraphics =  Graphics.FromHdc(destDC);
                        PaintBitmap(rect.Width, rect.Height);
                        try
                        {
                            if (fMainParts != null)
                            {
                                fMainParts.UpdateRegion(rgn, X, Y);
                            }
                        }
                        finally
                        {
                            // The blit runs in finally, so the cached image is still drawn if
                            // UpdateRegion throws.
                            fGraphics.SetClip(rgn, CombineMode.Replace);
                            fGraphics.DrawImage(fPaneBitmap, X, Y);
                            fGraphics.Dispose();
                            rgn.Dispose();
                        }
                        // Cleared only after a blit, so a skipped paint is redone in full later.
                        fCanvasChanged = false;
                    }
                }
                // Released on every path that acquired the mutex, including a zero destDC or an
                // empty window.
                PaintMutex.ReleaseMutex();
            }
        }
        /// <summary>
        /// Only the new design takes its border color from the skin. It reads the pixel 5 rows
        /// below the top-left of the FrameColor region, which is (66, 29).
        /// </summary>
        internal void InitSkinColors()
        {
            if (fNewDesign)
            {
                Rectangle rect = GetSkinRect(ObdelixSkinPartKind.FrameColor, ObdelixTaskPaneButtonState.isUp);
                fWndColor.Border = SkinResourceBitmap.GetPixel(rect.Left, rect.Top + 5);
            }
        }
        /// <summary>
        /// Custom messages that set a result return early without the base handler; all other
        /// handled messages continue to base.WndProc. Any exception is logged and reported through
        /// ExceptionManager instead of propagating into the window procedure.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                if (m.Msg == (int)WindowsAPI.WindowsMessages.WM_SETCURSOR)
                {
                    WmSetCursor(ref m);
                }
                else
                    if (m.Msg == (int)SubclassMessages.msgObdelixCommand)
                    {
                        // obdelixContainerRedraw is posted by the async path of
                        // PostObdelixRefresh. LParam carries the splitter offset, which is now
                        // applied synchronously.
                        if (m.WParam.ToInt32() == (int)TObdelixOperation.obdelixContainerRedraw)
                        {
                            PostObdelixRefresh(0, 0, true, m.LParam);
                        }
                        else
                            if (m.WParam.ToInt32() == (int)TObdelixOperation.obdelixAllowRedrawPane)
                            {
                                // Lifts the update lock that DoActionMinimize took on the host
                                // before it posted this command.
                                WindowsAPI.LockWindowUpdate(IntPtr.Zero);
                            }
                    }
                    else
                    if (m.Msg == (int)SubclassMessages.msgNegotiateWindowPane)
                    {
                        // Negotiation messages are answered by the app controller only when the
                        // owner supports adjacent windows. Otherwise they fall through to the base
                        // handler.
                        if (fObdelixControl != null && fObdelixControl.IsSupportAdjacentWindow() && fAppController != null)
                        {
                            m.Result = (IntPtr)fAppController.HandleMessage(m.Msg, m.WParam, m.LParam);
                            return;
                        }
                    }
                    else
                    if(m.Msg == (int)WindowsAPI.WindowsMessages.WM_LBUTTONDOWN)
                    {
                        WmLButtonDown(ref m);
                    }
                    else
                    if(m.Msg == (int)WindowsAPI.WindowsMessages.WM_LBUTTONDBLCLK)
                    {
                        WmLButtonDblClick(ref m);
                    }
                    else
                    if(m.Msg == (int)WindowsAPI.WindowsMessages.WM_ERASEBKGND)
                    {
                        // Background erasing is skipped because every pixel comes from
                        // fPaneBitmap.
                        WmEraseBkgnd(ref m);
                        return;
                    }
                    else
                    if(m.Msg == (int)WindowsAPI.WindowsMessages.WM_LBUTTONUP)
                    {
                        WmLButtonUp(ref m);
                    }
                    else
                    if(m.Msg == (int)WindowsAPI.WindowsMessages.WM_MOUSELEAVE)
                    {
                        WmMouseLeave(ref m);
                    }
                    else
                    if(m.Msg == (int)WindowsAPI.WindowsMessages.WM_MOUSEMOVE)
                    {
                        WmMouseMove(ref m);
                    }
                    else
                    if(m.Msg == (int)WindowsAPI.WindowsMessages.WM_WINDOWPOSCHANGING)
                    {
                        WmWindowPosChanging(ref m);
                    }
                    else
                    if (m.Msg == (int)SubclassMessages.msgRedesignSupport)
                    {
                        // Answers resOk when the owner supports the queried redesign version or
                        // there is no owner, and zero otherwise.
                        m.Result = IntPtr.Zero;
                        if (IsRedesignSupport((int)m.WParam))
                            m.Result = (IntPtr)SubclassMessages.resOk;
                        return;
                    }
                    else
                    if (m.Msg == (int)SubclassMessages.msgContainerShowFloating)
                    {
                        // WParam is the form to float. The FloatingFormHandle setter hides any
                        // previous form first.
                        FloatingFormHandle = m.WParam;
                        m.Result = (IntPtr)SubclassMessages.resOk;
                        return;
                    }
                    else
                    if (m.Msg == Convert.ToInt32(SubclassMessages.msgContainerHideFloating))
                    {
                        // Only a request for the form that is floating now is honoured. It is
                        // ignored while the host window is disabled.
                        if (m.WParam == FloatingFormHandle)
                        {
                            // The style is read before the null check on ObdelixControl, so this
                            // branch relies on ObdelixControl being set whenever a form is floating.
                            Int64 GWLStyle = (Int64)WindowsAPI.GetWindowLongCheckUnicode(ObdelixControl.HostHandle, WindowsAPI.GWL_STYLE);
                            bool IsDisabled = (GWLStyle & (long)WindowsAPI.WindowStyles.WS_DISABLED) != 0;
                            if (ObdelixControl != null && ObdelixControl.HostHandle != IntPtr.Zero)
                            {
                                if (IsDisabled)
                                {
                                    return;
                                }
                            }
                            FloatingFormHandle = IntPtr.Zero;
                        }
                    } else
                    if (m.Msg == (int)WindowsAPI.WindowsMessages.WM_CAPTURECHANGED)
                    {
                        // Losing mouse capture ends any drag in progress by dropping the drag
                        // container.
                        if (dragContainer != null)
                        {
                            dragContainer.Dispose();
                            dragContainer = null;
                        }
                    }
                base.WndProc(ref m);
            }
            catch (Exception ex)
            {
                Log.AddException(ex.Message, string.Empty);
                ExceptionManager.ProcessError(ex, this, "WndProc");
            }
        }
        /// <summary>
        /// Enables or disables the app window, not the host, while a form floats.
        /// </summary>
        internal virtual void HostEnableWindow(bool enabled)
        {
            WindowsAPI.EnableWindow(ObdelixControl.AppWindow.Handle, enabled);
        }
        internal virtual void OffsetPanePosition()
        {
        }
        /// <summary>
        /// Refreshes the app window while its parent is locked against updates, then dispatches
        /// every queued WM_PAINT at once. This paints the new layout before finally lifts the lock.
        /// The loop peeks without removing, then removes and dispatches with the A or W pair that
        /// matches the target window, and stops when no WM_PAINT remains.
        /// </summary>
        internal void SyncObdelixRefresh()
        {
            if (fAppWindow != null)
            {
                IntPtr backupWindow = fAppWindow.Parent;
                ObdelixLockWindowUpdate(backupWindow);
                try
                {
                    fAppWindow.ObdelixRefresh();
                    WindowsAPI.MSG msg;
                    // A handle of zero makes PeekMessage return messages for any window of the
                    // current thread.
                    HandleRef hWndRef = new HandleRef();
                    while (WindowsAPI.PeekMessageA(out msg, hWndRef, (uint)WindowsAPI.WindowsMessages.WM_PAINT, (uint)WindowsAPI.WindowsMessages.WM_PAINT, 0))
                    {
                        // The first peek only inspects the message. The second removes it with the
                        // matching character set before dispatch.
                        if (WindowsAPI.IsWindowUnicode(msg.hwnd))
                        {
                            if (WindowsAPI.PeekMessageW(out msg, hWndRef, (uint)WindowsAPI.WindowsMessages.WM_PAINT, (uint)WindowsAPI.WindowsMessages.WM_PAINT, 1))
                                WindowsAPI.DispatchMessageW(ref msg);
                        }
                        else
                        {
                            if (WindowsAPI.PeekMessageA(out msg, hWndRef, (uint)WindowsAPI.WindowsMessages.WM_PAINT, (uint)WindowsAPI.WindowsMessages.WM_PAINT, 1))
                                WindowsAPI.DispatchMessageA(ref msg);
                        }
                    }
                }
                finally
                {
                    ObdelixLockWindowUpdate(IntPtr.Zero);
                }
            }
        }
        /// <summary>
        /// With needProcess, the offset is applied, the layout is refreshed synchronously and the
        /// offset is reset. Without it, the offset is copied to unmanaged memory and posted to this
        /// window, and the same sequence runs later from WndProc. When lParam is zero, the offsetX
        /// and offsetY arguments are used instead.
        /// </summary>
        internal void PostObdelixRefresh(int offsetX, int offsetY, bool needProcess, IntPtr lParam)
        {
            WindowsAPI.POINT lmParam = new WindowsAPI.POINT();
            if (needProcess)
            {
                if (lParam != IntPtr.Zero)
                {
                    // A redraw posted by PostObdelixRefresh carries an HGlobal-allocated POINT. The
                    // receiver owns it and frees it after reading, so the sender must never free
                    // it.
                    lmParam = (WindowsAPI.POINT)Marshal.PtrToStructure(lParam, typeof(WindowsAPI.POINT));
                    SetSplitterMove(lmParam.X, lmParam.Y);
                    Marshal.FreeHGlobal(lParam);
                }
                else
                {
                    SetSplitterMove(offsetX, offsetY);
                }
                // SyncObdelixRefresh reads the splitter offset through the layout calculation. The
                // offset is reset to zero afterwards so a later refresh does not move the splitter
                // again.
                SyncObdelixRefresh();
                SetSplitterMove(0, 0);
            }
            else
            {
                lmParam.X = offsetX;
                lmParam.Y = offsetY;
                // This is the async path. The offset travels with the posted message in unmanaged
                // memory and WndProc applies it on obdelixContainerRedraw. Example: PostObdelixRefresh(12,
                // 0, false, …) later runs as SetSplitterMove(12, 0), then the refresh, then
                // SetSplitterMove(0, 0).
                IntPtr lptr = Marshal.AllocHGlobal(Marshal.SizeOf(lmParam));
                Marshal.StructureToPtr(lmParam, lptr, false);
                WindowsAPI.PostMessage(ObdelixHandle, (int)SubclassMessages.msgObdelixCommand, (IntPtr)TObdelixOperation.obdelixContainerRedraw, lptr);
            }
        }
        /// <summary>
        /// Locks window drawing for HwndLock, and zero unlocks. The method is virtual so derived
        /// panes can change how locking is done.
        /// </summary>
        internal virtual bool ObdelixLockWindowUpdate(IntPtr HwndLock)
        {
            return WindowsAPI.APILockWindowUpdate(HwndLock);
        }
        /// <summary>
        /// Starts from ScreenPos. When the form does not answer the interop version query with
        /// resOk, it shifts the position by the header height away from the pane's edge. Example: a
        /// Left layout with x = 100 and a header of 19 gives x = 119, while a Bottom layout moves y
        /// up by 19. Dock layouts replace the position with the pane's client position in the host.
        /// Returns true when the form answers msgShowFloating with resOk.
        /// </summary>
        internal bool ShowFormFloating(IntPtr formHandle)
        {
            WindowsAPI.WINDOWPOS formInfo = ScreenPos;
            int offSet;
            if (SubclassMessages.msgRedesignSupport.SendMessage(formHandle, (IntPtr)TObdelixInteop.adxiInteropVersion, IntPtr.Zero) != (IntPtr)SubclassMessages.resOk)
            {
                offSet = HeaderHeight;
                switch (FormLayout)
                {
                    case OBDELIXWindowLayout.Left:
                    case OBDELIXWindowLayout.DockLeft:
                        formInfo.x = formInfo.x + offSet;
                        break;
                    case OBDELIXWindowLayout.Right:
                    case OBDELIXWindowLayout.DockRight:
                        formInfo.x = formInfo.x - offSet;
                        break;
                    case OBDELIXWindowLayout.Top:
                    case OBDELIXWindowLayout.DockTop:
                        formInfo.y = formInfo.y + offSet;
                        break;
                    case OBDELIXWindowLayout.Bottom:
                    case OBDELIXWindowLayout.DockBottom:
                        formInfo.y = formInfo.y - offSet;
                        break;
                }
            }
            bool flag = false;
            if (fObdelixControl != null && fObdelixControl.IsDockLayout())
            {
                WindowsAPI.RectToWindowPos(WindowsAPI.GetClientPos(HostHandle, ObdelixHandle), ref formInfo);
            }
            // SendMessage returns only after the form has handled the message, so the buffer can
            // be freed right afterwards.
            IntPtr lptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WindowsAPI.WINDOWPOS)));
            Marshal.StructureToPtr(formInfo, lptr, false);
            flag = SubclassMessages.msgShowFloating.SendMessage(formHandle, ObdelixHandle, lptr) == (IntPtr)SubclassMessages.resOk;
            Marshal.FreeHGlobal(lptr);
            return flag;
        }
        /// <summary>
        /// Copies the bounds into the owner's ScreenPos, leaving flags and z-order at their default
        /// values.
        /// </summary>
        internal void UpdateFormPosition(Rectangle ABounds)
        {
            if (fObdelixControl != null)
            {
                WindowsAPI.WINDOWPOS formInfo = new WindowsAPI.WINDOWPOS();
                formInfo.x = ABounds.Left;
                formInfo.y = ABounds.Top;
                formInfo.cx = ABounds.Width;
                formInfo.cy = ABounds.Height;
                fObdelixControl.ScreenPos = formInfo;
            }
        }
        internal virtual void UpdateAppScrollBar()
        {
        }
        /// <summary>
        /// Computes the pane's wanted width for left/right layouts or height for top/bottom layouts
        /// from the user size and pending splitter offset. Hidden and minimized states then
        /// override it, and the margins are added. Example, Left layout, normal state, depth 4: an
        /// owner width of 200 reads as 204, and an offset of 10 gives 214. Minimized with a header
        /// of 19 gives 19 + 4 = 23. The offset is reset on exit.
        /// </summary>
        internal void GetRequiredSize(ref Size ASize)
        {
            OBDELIXRect Margin = PaneOffset;
            int step = SplitterDepth.Normal;
            ObdelixInternalRegionState tmpState = fObdelixControl.FormRegion.State;
            // Spacing beside the content: the collapsed depth when hidden, 4 when minimized, and
            // the normal depth otherwise.
            if (tmpState == ObdelixInternalRegionState.ssHidden) step = SplitterDepth.Collapsed;
            else
                if (tmpState == ObdelixInternalRegionState.ssMinimized) step = 4;
            int headerHeight = 0;
            if (IsHeaderVisible()) headerHeight = HeaderHeight;
            ASize.Width = 0;
            ASize.Height = 0;
            WindowsAPI.RECT tmpRect;
            OBDELIXWindowLayout Layout = FormLayout;
            switch (Layout)
            {
                case OBDELIXWindowLayout.Left:
                    ASize.Width = UserWidth + SplitterMove.X;
                    // For an injected owner, a splitter drag is stored back as the new user size.
                    // The UserWidth setter removes the splitter depth again.
                    if (SplitterMove.X != 0 && fObdelixControl.Injected)
                    {
                        UserWidth = ASize.Width;
                    }
                    switch (fObdelixControl.FormRegion.State)
                    {
                        case ObdelixInternalRegionState.ssHidden:
                            ASize.Width = step;
                            break;
                        case ObdelixInternalRegionState.ssMinimized:
                            ASize.Width = headerHeight + step;
                            break;
                    }
                    ASize.Width += Margin.Left + Margin.Right;
                    break;
                case OBDELIXWindowLayout.Right:
                    ASize.Width = UserWidth - SplitterMove.X;
                    if (SplitterMove.X != 0 && fObdelixControl.Injected)
                    {
                        UserWidth = ASize.Width;
                    }
                    switch (fObdelixControl.FormRegion.State)
                    {
                        case ObdelixInternalRegionState.ssHidden:
                            ASize.Width = step;
                            break;
                        case ObdelixInternalRegionState.ssMinimized:
                            ASize.Width = headerHeight + step;
                            break;
                    }
                    ASize.Width += Margin.Left + Margin.Right;
                    break;
                case OBDELIXWindowLayout.Top:
                    ASize.Height = UserHeight + SplitterMove.Y;
                    if (SplitterMove.Y != 0 && fObdelixControl.Injected)
                    {
                        UserHeight = ASize.Height;
                    }
                    // Top and bottom panes add the header to the height; left and right panes keep
                    // it out of the width.
                    if (IsHeaderVisible()) ASize.Height += headerHeight;
                    switch (fObdelixControl.FormRegion.State)
                    {
                        case ObdelixInternalRegionState.ssHidden:
                            ASize.Height = step;
                            break;
                        case ObdelixInternalRegionState.ssMinimized:
                            ASize.Height = headerHeight + step;
                            break;
                    }
                    ASize.Height += Margin.Top + Margin.Bottom;
                    break;
                case OBDELIXWindowLayout.Bottom:
                    ASize.Height = UserHeight - SplitterMove.Y;
                    if (SplitterMove.Y != 0 && fObdelixControl.Injected)
                    {
                        UserHeight = ASize.Height;
                    }
                    if (IsHeaderVisible()) ASize.Height += headerHeight;
                    switch (fObdelixControl.FormRegion.State)
                    {
                        case ObdelixInternalRegionState.ssHidden:
                            ASize.Height = step;
                            break;
                        case ObdelixInternalRegionState.ssMinimized:
                            ASize.Height = headerHeight + step;
                            break;
                    }
                    ASize.Height += Margin.Top + Margin.Bottom;
                    break;
                // An owner with IsClientLayout gets only the header strip's height. Otherwise the
                // pane takes the host's full window width.
                case OBDELIXWindowLayout.Client:
                    if (fObdelixControl.IsClientLayout)
                    {
                        ASize.Height = headerHeight + step + Margin.Top + Margin.Bottom + 1;
                    }
                    else
                    {
                        WindowsAPI.GetWindowRect(HostHandle, out tmpRect);
                        ASize.Width = tmpRect.Right - tmpRect.Left;
                    }
                    break;
            }
            // The offset is used up here, so a second call without a new drag gives the plain user
            // size.
            fSplitterMove.X = 0;
            fSplitterMove.Y = 0;
        }
        internal virtual int GetExistingLayouts()
        {
            return 0;
        }
        /// <summary>
        /// Only the Header kind has an offset; every other kind returns (0, 0). The old design uses
        /// (2, 2) for tpsXP and smaller offsets for tpsDefault that depend on state and pane
        /// layout. The new design uses (1, 1).
        /// </summary>
        internal virtual Point GetSkinPartOffset(ObdelixSkinPartKind kind)
        {
            Point result = new Point();
            switch (kind)
            {
                case ObdelixSkinPartKind.Header:
                    if (!NewDesign)
                    {
                        result = new Point(2, 2);
                        if (Preset == ObdelixTaskPanePreset.tpsDefault)
                        {
                            if (IsMinimizedState()) result = new Point(1, 1);
                            else
                                if (PaneLayout == ObdelixPaneLayout.plVertical)
                            result = new Point(0, 1);
                            else
                                result = new Point(1, 0);
                        }
                    }
                    else
                        result = new Point(1, 1);
                    break;
            }
            return result;
        }
        /// <summary>
        /// Same lookup, for callers that do not need the indent.
        /// </summary>
        internal Rectangle GetSkinRect(ObdelixSkinPartKind kind, ObdelixTaskPaneButtonState state)
        {
            Rectangle indent = new Rectangle();
            return GetSkinRect(kind, state, ref indent);
        }
        /// <summary>
        /// Converts edge coordinates to a Rectangle, so Right and Bottom of the result equal the
        /// right and bottom arguments. Example: (37, 4, 60, 33) gives X 37, Y 4, width 23, height
        /// 29. For an indent, (6, 6, 6, 6) gives width and height 0 but Left, Top, Right and Bottom
        /// of 6. The indent's four edges therefore carry the four margin sizes.
        /// </summary>
        private void SetRect(ref Rectangle rect, int left, int top, int right, int bottom)
        {
            rect.X = left;
            rect.Y = top;
            rect.Width = right - left;
            rect.Height = bottom - top;
        }
        /// <summary>
        /// Returns a source region in SkinResourceBitmap for a skin part. Through indent it also
        /// returns the corner margins that DrawImageByParts keeps unstretched. Parts and states
        /// without an entry return an empty rectangle and leave indent as it was passed.
        /// </summary>
        internal Rectangle GetSkinRect(ObdelixSkinPartKind kind, ObdelixTaskPaneButtonState state, ref Rectangle indent)
        {
            Rectangle result = new Rectangle();
            OBDELIXWindowLayout formLayout = FormLayout;
            ObdelixPaneLayout paneLayout = PaneLayout;
            switch (kind)
            {
                case ObdelixSkinPartKind.HeaderMinimize:
                    SetRect(ref indent, 6, 6, 6, 6);
                    if (paneLayout == ObdelixPaneLayout.plVertical)
                        SetRect(ref result, 4, 4, 27, 71);
                    if (paneLayout == ObdelixPaneLayout.plHorizontal)
                        SetRect(ref result, 37, 4, 60, 33);
                    break;
                case ObdelixSkinPartKind.BackGround:
                    SetRect(ref result, 132, 29, 145, 142);
                    break;
                case ObdelixSkinPartKind.FrameColor:
                    SetRect(ref result, 66, 24, 68, 30);
                    break;
                case ObdelixSkinPartKind.Header:
                    SetRect(ref indent, 6, 6, 6, 6);
                    SetRect(ref result, 37, 4, 60, 33);
                    break;
                case ObdelixSkinPartKind.Separator:
                    SetRect(ref result, 95, 41, 97, 66);
                    // Minimized panes in left and right layouts use a separate separator region;
                    // other layouts keep the default one.
                    if (IsMinimizedState())
                    {
                        switch (formLayout)
                        {
                            case OBDELIXWindowLayout.Left:
                            case OBDELIXWindowLayout.DockLeft:
                                SetRect(ref result, 33, 71, 95, 73);
                                break;
                            case OBDELIXWindowLayout.Right:
                            case OBDELIXWindowLayout.DockRight:
                                SetRect(ref result, 33, 68, 95, 70);
                                break;
                        }
                    }
                    break;
                case ObdelixSkinPartKind.Shadow:
                    SetRect(ref indent, 10, 10, 10, 10);
                    SetRect(ref result, 122, 0, 149, 27);
                    break;
                case ObdelixSkinPartKind.FloatingShadow:
                    SetRect(ref indent, 7, 7, 7, 7);
                    SetRect(ref result, 66, 0, 88, 22);
                    break;
                case ObdelixSkinPartKind.ButtonMinimize:
                    SetRect(ref indent, 5, 5, 5, 5);
                    SetRect(ref result, 38, 5, 59, 32);
                    break;
                case ObdelixSkinPartKind.Button:
                    // Vertical panes pick a region per form layout, and horizontal panes share one
                    // pair. isFocused and isSelected/isPressed are the only states with regions,
                    // so isUp returns an empty rectangle.
                    if (paneLayout == ObdelixPaneLayout.plVertical)
                    {
                        switch (formLayout)
                        {
                            case OBDELIXWindowLayout.Left:
                                {
                                    switch (state)
                                    {
                                        case ObdelixTaskPaneButtonState.isFocused:
                                            SetRect(ref indent, 10, 10, 10, 10);
                                            SetRect(ref result, 0, 113, 27, 142);
                                            break;
                                        case ObdelixTaskPaneButtonState.isSelected:
                                        case ObdelixTaskPaneButtonState.isPressed:
                                            SetRect(ref indent, 10, 10, 10, 10);
                                            SetRect(ref result, 29, 113, 56, 142);
                                            break;
                                    }
                                    break;
                                }
                            case OBDELIXWindowLayout.Right:
                                {
                                    switch (state)
                                    {
                                        case ObdelixTaskPaneButtonState.isFocused:
                                            SetRect(ref indent, 10, 10, 10, 10);
                                            SetRect(ref result, 58, 113, 85, 142);
                                            break;
                                        case ObdelixTaskPaneButtonState.isSelected:
                                        case ObdelixTaskPaneButtonState.isPressed:
                                            SetRect(ref indent, 10, 10, 10, 10);
                                            SetRect(ref result, 87, 113, 114, 142);
                                            break;
                                    }
                                    break;
                                }
                            case OBDELIXWindowLayout.DockLeft:
                                {
                                    switch (state)
                                    {
                                        case ObdelixTaskPaneButtonState.isFocused:
                                            SetRect(ref indent, 10, 5, 10, 5);
                                            SetRect(ref result, 0, 77, 64, 93);
                                            break;
                                        case ObdelixTaskPaneButtonState.isSelected:
                                        case ObdelixTaskPaneButtonState.isPressed:
                                            SetRect(ref indent, 10, 5, 10, 5);
                                            SetRect(ref result, 66, 77, 130, 93);
                                            break;
                                    }
                                    break;
                                }
                            case OBDELIXWindowLayout.DockRight:
                                {
                                    switch (state)
                                    {
                                        case ObdelixTaskPaneButtonState.isFocused:
                                            SetRect(ref indent, 10, 5, 10, 5);
                                            SetRect(ref result, 0, 95, 64, 111);
                                            break;
                                        case ObdelixTaskPaneButtonState.isSelected:
                                        case ObdelixTaskPaneButtonState.isPressed:
                                            SetRect(ref indent, 10, 5, 10, 5);
                                            SetRect(ref result, 66, 95, 130, 111);
                                            break;
                                    }
                                    break;
                                }
                        }
                    }
                    else
                    {
                        switch (state)
                        {
                            case ObdelixTaskPaneButtonState.isFocused:
                                SetRect(ref indent, 10, 10, 10, 10);
                                SetRect(ref result, 33, 39, 62, 66);
                                break;
                            case ObdelixTaskPaneButtonState.isSelected:
                            case ObdelixTaskPaneButtonState.isPressed:
                                SetRect(ref indent, 10, 10, 10, 10);
                                SetRect(ref result, 64, 39, 93, 66);
                                break;
                        }
                    }
                    break;
            }
            return result;
        }
        /// <summary>
        /// Returns the glyph region in SkinResourceBitmap for a pane button. Buttons without an
        /// entry give an empty rectangle.
        /// </summary>
        internal Rectangle GetSkinRect(ObdelixTaskPaneButton btnImage, ObdelixTaskPaneButtonState state)
        {
            Rectangle result = new Rectangle();
            OBDELIXWindowLayout formLayout = FormLayout;
            ObdelixPaneLayout paneLayout = PaneLayout;
            switch (btnImage)
            {
                case ObdelixTaskPaneButton.Next:
                    SetRect(ref result, 110, 0, 120, 10);
                    break;
                case ObdelixTaskPaneButton.Back:
                    SetRect(ref result, 110, 12, 120, 22);
                    break;
                case ObdelixTaskPaneButton.Menu:
                    SetRect(ref result, 110, 24, 120, 34);
                    break;
                case ObdelixTaskPaneButton.Close:
                    SetRect(ref result, 110, 36, 120, 46);
                    break;
                case ObdelixTaskPaneButton.Minimize:
                    // The minimize glyph depends on both the form layout and the pane state. A
                    // normal Left pane uses the region a minimized Right pane uses, and the other
                    // layout pairs swap the same way.
                    if (IsMinimizedState())
                    {
                        switch (formLayout)
                        {
                            case OBDELIXWindowLayout.Left:
                            case OBDELIXWindowLayout.DockLeft:
                                SetRect(ref result, 98, 0, 109, 11);
                                break;
                            case OBDELIXWindowLayout.Right:
                            case OBDELIXWindowLayout.DockRight:
                                SetRect(ref result, 98, 24, 109, 35);
                                break;
                            case OBDELIXWindowLayout.Top:
                            case OBDELIXWindowLayout.DockTop:
                                SetRect(ref result, 98, 12, 109, 23);
                                break;
                            case OBDELIXWindowLayout.Bottom:
                            case OBDELIXWindowLayout.DockBottom:
                                SetRect(ref result, 98, 36, 109, 47);
                                break;
                        }
                    }
                    else
                    {
                        switch (formLayout)
                        {
                            case OBDELIXWindowLayout.Left:
                            case OBDELIXWindowLayout.DockLeft:
                                SetRect(ref result, 98, 24, 109, 35);
                                break;
                            case OBDELIXWindowLayout.Right:
                            case OBDELIXWindowLayout.DockRight:
                                SetRect(ref result, 98, 0, 109, 11);
                                break;
                            case OBDELIXWindowLayout.Top:
                            case OBDELIXWindowLayout.DockTop:
                                SetRect(ref result, 98, 36, 109, 47);
                                break;
                            case OBDELIXWindowLayout.Bottom:
                            case OBDELIXWindowLayout.DockBottom:
                                SetRect(ref result, 98, 12, 109, 23);
                                break;
                        }
                    }
                    break;
                case ObdelixTaskPaneButton.ScrollNext:
                    SetRect(ref result, 110, 48, 121, 59);
                    // Vertical panes take the scroll glyphs from the column to the left.
                    if (paneLayout == ObdelixPaneLayout.plVertical) SetRect(ref result, 98, 48, 109, 59);
                    break;
                case ObdelixTaskPaneButton.ScrollBack:
                    SetRect(ref result, 110,60 , 121, 71);
                    if (paneLayout == ObdelixPaneLayout.plVertical) SetRect(ref result, 98, 60, 109, 71);
                    break;
            }

            return result;
        }
        /// <summary>
        /// Returns a new Font on each call. The caller disposes it, as DrawPaneText does.
        /// </summary>
        internal virtual Font GetTextFont()
        {
            return new Font(Font, Font.Style);
        }
        /// <summary>
        /// Returns the host's whole window rectangle in screen coordinates; derived panes may
        /// narrow it.
        /// </summary>
        internal virtual WindowsAPI.RECT GetSuperGridArea(IntPtr hostHandle)
        {
            WindowsAPI.RECT tmpRect;
            WindowsAPI.GetWindowRect(hostHandle, out tmpRect);
            return tmpRect;
        }
        /// <summary>
        /// Splits the app window's MainPos between the pane (ScreenPos) and the app window
        /// (fAppWindow.ScreenPos) for the owner's layout. Without SWP_FRAMECHANGED in MainPos, the
        /// app window loses the pane's slice; with it, MainPos grows by the slice instead. Widths
        /// are clamped to 10 .. MainPos.cx − 10 and heights to minHeight .. MainPos.cy − 10, then
        /// hidden and minimized states replace the size. Example, Left, MainPos x 0 width 800, user
        /// width 204: the pane is 204 wide, and the app window gets x 204 and width 596.
        /// </summary>
        internal virtual void RecalcScreenPosition()
        {
            if (fAppWindow != null && fAppWindow.Handle != IntPtr.Zero)
            {
                fNeedDockUpdate = false;
                // SWP_FRAMECHANGED in MainPos selects the mode in which MainPos grows by the
                // pane's size instead of the app window shrinking.
                bool IsMainPosValid = ((fAppWindow.MainPos.flags & (int)WindowsAPI.WindowPosFlags.SWP_FRAMECHANGED) != 0);
                OBDELIXRect Margin = PaneOffset;
                int headerHeight = 0;
                ObdelixInternalRegionState tmpState = fObdelixControl.FormRegion.State;
                int step = SplitterDepth.Normal;
                if (tmpState == ObdelixInternalRegionState.ssHidden) step = SplitterDepth.Collapsed;
                else
                    if (tmpState == ObdelixInternalRegionState.ssMinimized) step = 4;
                // Minimum pane height for top and bottom layouts: 10, or header + step + 1 when
                // the header is visible. For example, a header of 19 and a step of 4 give 24.
                int minHeight = 10;
                if (IsHeaderVisible()) { headerHeight = HeaderHeight; minHeight = headerHeight + step + 1; }
                // Both positions start as copies of MainPos, and each layout then carves the pane
                // out of them.
                ScreenPos = fAppWindow.MainPos;
                fAppWindow.ScreenPos = fAppWindow.MainPos;
                int tmpFlags;
                switch (fObdelixControl.ObdelixLayout)
                {
                    case OBDELIXWindowLayout.Client:
                        // In a client region the pane is only a header strip above the app window,
                        // or nothing when the header is hidden.
                        if (fObdelixControl.IsClientLayout)
                        {
                            if (IsHeaderVisible())
                            {
                                ScreenPos.cy = headerHeight + step + Margin.Top + Margin.Bottom + 1;
                                fAppWindow.ScreenPos.y += ScreenPos.cy;
                                fAppWindow.ScreenPos.cy -= ScreenPos.cy;
                            }
                            else
                            {
                                ScreenPos.cx = 0;
                                ScreenPos.cy = 0;
                            }
                        }
                        else
                        {
                            // Outside a client region the app window gets zero width and the
                            // owner's splitter style is cleared.
                            fObdelixControl.fSplitterStyle = 0;
                            fAppWindow.ScreenPos.cx = 0;
                        }
                        break;
                    case OBDELIXWindowLayout.Left:
                        ScreenPos.cx = UserWidth + SplitterMove.X;
                        if (IsMainPosValid)
                        {
                            ScreenPos.x = Left;
                            fAppWindow.MainPos.x = ScreenPos.x;
                            fAppWindow.MainPos.cx += ScreenPos.cx;
                        }
                        if (fSplitterMove.X != 0 && fObdelixControl.Injected)
                        {
                            UserWidth = ScreenPos.cx;
                        }
                        // If the clamp changes a dragged size, the clamped size is stored as the
                        // user width so the next layout starts from it.
                        if (ScreenPos.cx > fAppWindow.MainPos.cx - 10)
                        {
                            ScreenPos.cx = fAppWindow.MainPos.cx - 10;
                            if (SplitterMove.X != 0) UserWidth = ScreenPos.cx;
                        }
                        else
                            if (ScreenPos.cx < 10)
                        {
                            ScreenPos.cx = 10;
                            if (SplitterMove.X != 0) UserWidth = ScreenPos.cx;
                        }
                        switch (fObdelixControl.FormRegion.State)
                        {
                            case ObdelixInternalRegionState.ssHidden:
                                ScreenPos.cx = step;
                                break;
                            case ObdelixInternalRegionState.ssMinimized:
                                ScreenPos.cx = headerHeight + step;
                                break;
                        }
                        ScreenPos.cx += (Margin.Left + Margin.Right);
                        // Convert.ToByte(!IsMainPosValid) is 1 or 0, so the app window moves and
                        // shrinks by the pane's width only when MainPos was not marked.
                        fAppWindow.ScreenPos.x += ScreenPos.cx * Convert.ToByte(!IsMainPosValid);
                        fAppWindow.ScreenPos.cx -= ScreenPos.cx * Convert.ToByte(!IsMainPosValid);
                        break;
                    case OBDELIXWindowLayout.Right:
                        ScreenPos.cx = UserWidth - SplitterMove.X;
                        if (IsMainPosValid)
                        {
                            fAppWindow.MainPos.cx += ScreenPos.cx;
                        }
                        if (fSplitterMove.X != 0 && fObdelixControl.Injected)
                        {
                            UserWidth = ScreenPos.cx;
                        }
                        if (ScreenPos.cx > fAppWindow.MainPos.cx - 10)
                        {
                            ScreenPos.cx = fAppWindow.MainPos.cx - 10;
                            if (SplitterMove.X != 0) UserWidth = ScreenPos.cx;
                        }
                        else
                            if (ScreenPos.cx < 10)
                        {
                            ScreenPos.cx = 10;
                            if (SplitterMove.X != 0) UserWidth = ScreenPos.cx;
                        }
                        switch (fObdelixControl.FormRegion.State)
                        {
                            case ObdelixInternalRegionState.ssHidden:
                                ScreenPos.cx = step;
                                break;
                            case ObdelixInternalRegionState.ssMinimized:
                                ScreenPos.cx = headerHeight + step;
                                break;
                        }
                        ScreenPos.cx += (Margin.Left + Margin.Right);
                        // A right pane is placed against the right edge of MainPos, at x =
                        // MainPos.x + MainPos.cx − width.
                        ScreenPos.x = fAppWindow.MainPos.x + fAppWindow.MainPos.cx - ScreenPos.cx;
                        fAppWindow.ScreenPos.cx -= ScreenPos.cx * Convert.ToByte(!IsMainPosValid);
                        break;
                    case OBDELIXWindowLayout.Top:
                        ScreenPos.cy = UserHeight + SplitterMove.Y;
                        if (IsMainPosValid)
                        {
                            ScreenPos.y = Top;
                            fAppWindow.MainPos.y = ScreenPos.y;
                            fAppWindow.MainPos.cy += ScreenPos.cy;
                        }
                        if (SplitterMove.Y != 0 && fObdelixControl.Injected)
                        {
                            UserHeight = ScreenPos.cy;
                        }
                        // The header is added after the user height is stored, so the user height
                        // never includes it. The clamps below subtract it again when they store a
                        // value.
                        if (IsHeaderVisible()) ScreenPos.cy += headerHeight;
                        if (ScreenPos.cy > fAppWindow.MainPos.cy - 10)
                        {
                            ScreenPos.cy = fAppWindow.MainPos.cy - 10;
                            if (SplitterMove.Y != 0)
                                UserHeight = ScreenPos.cy - headerHeight;
                        }
                        else
                            if (ScreenPos.cy < minHeight)
                        {
                            ScreenPos.cy = minHeight;
                            if (SplitterMove.Y != 0)
                                UserHeight = ScreenPos.cy - headerHeight;
                        }
                        switch (fObdelixControl.FormRegion.State)
                        {
                            case ObdelixInternalRegionState.ssHidden:
                                ScreenPos.cy = step;
                                break;
                            case ObdelixInternalRegionState.ssMinimized:
                                ScreenPos.cy = headerHeight + step;
                                break;
                        }
                        ScreenPos.cy += (Margin.Top + Margin.Bottom);
                        fAppWindow.ScreenPos.y += ScreenPos.cy * Convert.ToByte(!IsMainPosValid);
                        fAppWindow.ScreenPos.cy -= ScreenPos.cy * Convert.ToByte(!IsMainPosValid);
                        break;
                    case OBDELIXWindowLayout.Bottom:
                        ScreenPos.cy = UserHeight - SplitterMove.Y;
                        if (IsMainPosValid)
                        {
                            fAppWindow.MainPos.cy += ScreenPos.cy;
                        }
                        if (SplitterMove.Y != 0 && fObdelixControl.Injected)
                        {
                            UserHeight = ScreenPos.cy;
                        }
                        if (IsHeaderVisible()) ScreenPos.cy += headerHeight;
                        if (ScreenPos.cy > fAppWindow.MainPos.cy - 10)
                        {
                            ScreenPos.cy = fAppWindow.MainPos.cy - 10;
                            if (SplitterMove.Y != 0) UserHeight = ScreenPos.cy - headerHeight;
                        }
                        else
                            if (ScreenPos.cy < minHeight)
                        {
                            ScreenPos.cy = minHeight;
                            if (SplitterMove.Y != 0) UserHeight = ScreenPos.cy - headerHeight;
                        }
                        switch (fObdelixControl.FormRegion.State)
                        {
                            case ObdelixInternalRegionState.ssHidden:
                                ScreenPos.cy = step;
                                break;
                            case ObdelixInternalRegionState.ssMinimized:
                                ScreenPos.cy = headerHeight + step;
                                break;
                        }
                        ScreenPos.cy += (Margin.Top + Margin.Bottom);
                        ScreenPos.y = fAppWindow.MainPos.y + fAppWindow.MainPos.cy - ScreenPos.cy;
                        fAppWindow.ScreenPos.cy -= ScreenPos.cy * Convert.ToByte(!IsMainPosValid);
                        break;
                    // Docked panes leave the whole area to the pane. The app window is collapsed
                    // to zero width, and for DockLeft it is first moved to its right edge.
                    // ScreenPos still holds MainPos here, so a splitter drag stores that width
                    // less the margin and step.
                    case OBDELIXWindowLayout.DockLeft :
                        fAppWindow.ScreenPos.x += fAppWindow.ScreenPos.cx;
                        fAppWindow.ScreenPos.cx = 0;
                        if ((SplitterMove.X != 0) && !IsMinimizedState())
                        {
                            UserWidth = ScreenPos.cx - (Margin.Left + step);
                            fSplitterMove.X = 0;
                        }
                        break;
                    case OBDELIXWindowLayout.DockRight :
                        fAppWindow.ScreenPos.cx = 0;
                        if (SplitterMove.X != 0 && !IsMinimizedState())
                        {
                            UserWidth = ScreenPos.cx - (Margin.Right + step);
                            fSplitterMove.X = 0;
                        }
                        break;
                    case OBDELIXWindowLayout.DockTop:
                        fAppWindow.ScreenPos.y += fAppWindow.ScreenPos.cy;
                        fAppWindow.ScreenPos.cy = 0;
                        if (SplitterMove.Y != 0 && !IsMinimizedState())
                        {
                            UserHeight = ScreenPos.cy - headerHeight - (Margin.Top + step);
                            fSplitterMove.Y = 0;
                        }
                        // With splitter resizing enabled, a docked height that exceeds the user
                        // height plus the header flags a pending dock update.
                        if (EnableSplitterResize())
                        {
                            fNeedDockUpdate = ScreenPos.cy - headerHeight > UserHeight;
                        }
                        break;
                    case OBDELIXWindowLayout.DockBottom:
                        fAppWindow.ScreenPos.cy = 0;
                        if (SplitterMove.Y != 0 && !IsMinimizedState())
                        {
                            UserHeight = ScreenPos.cy - headerHeight - (Margin.Bottom + step);
                            fSplitterMove.Y = 0;
                        }
                        if (EnableSplitterResize())
                        {
                            fNeedDockUpdate = ScreenPos.cy - headerHeight > UserHeight;
                        }
                        break;
                }
                // SWP_NOSIZE is added when the size is unchanged. SWP_NOZORDER is added unless the
                // pane has a z-order position to move to.
                tmpFlags = 0;
                if (ScreenPos.cx == Width && ScreenPos.cy == Height)
                {
                    tmpFlags = (int)WindowsAPI.WindowPosFlags.SWP_NOSIZE;
                }
                if (PositionInZOrder != IntPtr.Zero)
                {
                    ScreenPos.flags = (int)WindowsAPI.WindowPosFlags.SWP_NOACTIVATE | tmpFlags;
                }
                else
                {
                    ScreenPos.flags = (int)WindowsAPI.WindowPosFlags.SWP_NOACTIVATE | (int)WindowsAPI.WindowPosFlags.SWP_NOZORDER | tmpFlags;
                }
                OffsetPanePosition();
                // While a form floats, the app window is placed after it in the z-order, and the
                // SWP_NOZORDER bit of its flags is flipped by XOR.
                if ((int)FloatingFormHandle > 0)
                {
                    fAppWindow.ScreenPos.hwndInsertAfter = FloatingFormHandle;
                    fAppWindow.ScreenPos.flags = fAppWindow.ScreenPos.flags ^ (int)WindowsAPI.WindowPosFlags.SWP_NOZORDER;
                }
            }
        }

        /// <summary>
        /// After default processing, hit-tests the cursor and sends the part under it a hover. In
        /// WM_SETCURSOR the high word of LParam is the mouse message that triggered it, and that
        /// value is passed to DoMouseHover.
        /// </summary>
        private void WmSetCursor(ref Message m)
        {
            DefWndProc(ref m);
            // Skipped while the parts are being rebuilt or are missing.
            if (!fUpdating && fMainParts != null)
            {
                BeginUpdate();
                Point MousePosition = GetMouseCursorPos();
                ObdelixPanePart NewSelect = fMainParts.FindPart(MousePosition);
                SelectedPart = NewSelect;
                if (NewSelect != null)
                {
                    NewSelect.DoMouseHover(NewSelect, (int)m.LParam >> 16, MousePosition);
                }
                EndUpdate();
            }
        }
        private void WmEraseBkgnd(ref Message m)
        {
            m.Result = (IntPtr)1;
        }
        /// <summary>
        /// Requests WM_MOUSELEAVE once per entry. When WParam is exactly MK_LBUTTON, with no other
        /// button or key flag set, the splitter ruler gets the move. After the drag delay, the form
        /// drag also receives the offset from the button-down point.
        /// </summary>
        private void WmMouseMove(ref Message m)
        {
            WindowsAPI.TRACKMOUSEEVENT lptme = new WindowsAPI.TRACKMOUSEEVENT();
            DefWndProc(ref m);
            if (!fIsMouseTracking)
            {
                fIsMouseTracking = true;
                lptme.cbSize = Marshal.SizeOf(lptme);
                lptme.dwFlags = (uint)WindowsAPI.TMEventFlags.TME_LEAVE;
                lptme.hwndTrack = Handle;
                lptme.dwHoverTime = 0;
                WindowsAPI.TrackMouseEvent(ref lptme);
            }
            if ((int)m.WParam == (int)WindowsAPI.ModifierKeys.MK_LBUTTON)
            {
                Point mousePos;
                if (fSplitterRuler != null)
                {
                    mousePos = GetMouseCursorPos();
                    fSplitterRuler.DoMouseMove((int)m.WParam, mousePos);
                }
                // LParam packs signed 16-bit client coordinates. Shifting left and then right by
                // 16 sign-extends the low word, so 0xFFFE gives x = −2, and >> 16 yields the high
                // word. Example: LParam 0x0014000A with a press at (4, 5) gives an offset of (6,
                // 15).
                Point CursorOffset = new Point(((int)m.LParam << 16 >> 16) - fDragMousePos.X, ((int)m.LParam >> 16) - fDragMousePos.Y);
                if (DelayBeforeDrag > MaxDelayBeforeDrag)
                {
                    DoActionDraggingForm(CursorOffset);
                }
                else
                    DelayBeforeDrag += 1;
            }
        }
        /// <summary>
        /// Clears tracking so the next move requests a new leave notification, and deselects the
        /// part so no hover state remains.
        /// </summary>
        private void WmMouseLeave(ref Message m)
        {
            fIsMouseTracking = false;
            BeginUpdate();
            SelectedPart = null;
            EndUpdate();
            DefWndProc(ref m);
        }
        /// <summary>
        /// Presses the part under the cursor, starts the splitter ruler if one was created, and
        /// records the press position for the drag offset.
        /// </summary>
        private void WmLButtonDown(ref Message m)
        {
            DefWndProc(ref m);
            BeginUpdate();
            Point MousePosition = GetMouseCursorPos();
            ObdelixPanePart NewSelect = fMainParts.FindPart(MousePosition);
            SelectedPart = NewSelect;
            if (NewSelect != null)
            {
                NewSelect.DoMouseDown(NewSelect, (int)m.WParam, MousePosition);
            }
            EndUpdate();
            if (fSplitterRuler != null)
            {
                fSplitterRuler.DoMouseDown(0, MousePosition);
            }
            fDragMousePos.X = (int)m.LParam << 16 >> 16;
            fDragMousePos.Y = (int)m.LParam >> 16;
        }
        /// <summary>
        /// A double click marks the part pressed before its double-click handler runs.
        /// </summary>
        private void WmLButtonDblClick(ref Message m)
        {
            DefWndProc(ref m);
            BeginUpdate();
            Point MousePosition = GetMouseCursorPos();
            ObdelixPanePart NewSelect = fMainParts.FindPart(MousePosition);
            SelectedPart = NewSelect;
            if (NewSelect != null)
            {
                NewSelect.State = ObdelixTaskPaneButtonState.isPressed;
                NewSelect.DoMouseDblClick(NewSelect, 0, MousePosition);
            }
            EndUpdate();
        }
        /// <summary>
        /// Releases the part and the splitter ruler, resets the drag delay, and finally ends any
        /// drag through DoActionStopDragging.
        /// </summary>
        private void WmLButtonUp(ref Message m)
        {
            DefWndProc(ref m);
            BeginUpdate();
            Point MousePosition = GetMouseCursorPos();
            ObdelixPanePart NewSelect = fMainParts.FindPart(MousePosition);
            SelectedPart = NewSelect;
            if (NewSelect != null)
            {
                NewSelect.DoMouseUp(NewSelect, 0, MousePosition);
            }
            EndUpdate();
            if (fSplitterRuler != null)
            {
                fSplitterRuler.DoMouseUp(0, MousePosition);
                fSplitterRuler.Dispose();
                fSplitterRuler = null;
            }
            DelayBeforeDrag = 0;
            DoActionStopDragging();
        }
        /// <summary>
        /// Marks the canvas dirty, drops the selection without resetting its state, then
        /// re-initializes the parts and lays them out for the new size with fUpdating set. It posts
        /// WM_PAINT at the end. fUpdating is cleared in finally so a layout that throws does not
        /// block later hit tests.
        /// </summary>
        internal void RecreateParts(int AWidth, int AHeight)
        {
            CanvasChanged();
            fSelectedPart = null;
            fUpdating = true;
            try
            {
                fMainParts.Initialize();
                fMainParts.Bounds = new Rectangle(0, 0, AWidth, AHeight);
            }
            finally
            {
                fUpdating = false;
            }
            WindowsAPI.PostMessage(ObdelixHandle, (int)WindowsAPI.WindowsMessages.WM_PAINT, IntPtr.Zero, IntPtr.Zero);
        }
        /// <summary>
        /// The incoming WINDOWPOS gives the new size before the window changes. Zero or negative
        /// sizes do not rebuild the parts.
        /// </summary>
        private void WmWindowPosChanging(ref Message m)
        {
            WindowsAPI.WINDOWPOS msgRect = (WindowsAPI.WINDOWPOS)Marshal.PtrToStructure(m.LParam, typeof(WindowsAPI.WINDOWPOS));
            if ((msgRect.cx > 0) && (msgRect.cy > 0))
            {
                RecreateParts(msgRect.cx, msgRect.cy);
            }
            DefWndProc(ref m);
        }
        /// <summary>
        /// Ignores the clip rectangle in e and repaints the whole window, including the non-client
        /// area, from the cached bitmap. Nothing is drawn in design mode.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.DesignMode) return;
            IntPtr dc = WindowsAPI.GetWindowDC(ObdelixHandle);
            PaintTo(dc, 0, 0);
            WindowsAPI.ReleaseDC(ObdelixHandle, dc);
        }
        /// <summary>
        /// Left empty so WinForms paints no background under the bitmap.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        /// <summary>
        /// The OLE drop-target callbacks return 0, which is S_OK. The entered data object is kept
        /// for OleDragOver.
        /// </summary>
        public int OleDragEnter([In, MarshalAs(UnmanagedType.Interface)] System.Object pDataObj, [In, Out, MarshalAs(UnmanagedType.U4)] int grfKeyState, [In, MarshalAs(UnmanagedType.U8)] long pt, [In, Out] ref int pdwEffect)
        {
            dropObject = pDataObj;
            return 0;
        }
        /// <summary>
        /// pdwEffect starts as 0, meaning no drop effect. pt is split so bits 16–31 go to the first
        /// GetApiPoint argument and bits 0–15 to the second.
        /// </summary>
        public int OleDragOver([In, Out, MarshalAs(UnmanagedType.U4)] int grfKeyState, [In, MarshalAs(UnmanagedType.U8)] long pt, [In, Out] ref int pdwEffect)
        {
            pdwEffect = 0;
            DragSelectedPart = fMainParts.FindPart(GetMouseCursorPos());
            if (tempFormHandle != IntPtr.Zero)
            {
                ObdelixDragOverMinimizedParams tmpParam = new ObdelixDragOverMinimizedParams();
                tmpParam.KeyState = grfKeyState;
                tmpParam.pt = WindowsAPI.GetApiPoint( (int)(( pt & 0xffff0000) >> 16), (int)( pt & 0xffff));
                tmpParam.DataObject = Marshal.GetIUnknownForObject(dropObject);
            }
            return 0;
        }
        public int OleDragLeave()
        {
            dropObject = null;
            return 0;
        }
        public int OleDrop([In, MarshalAs(UnmanagedType.Interface)] System.Object pDataObj, [In, MarshalAs(UnmanagedType.U4)] int grfKeyState, [In, MarshalAs(UnmanagedType.U8)] long pt, [In, Out] ref int pdwEffect)
        {
            dropObject = null;
            return 0;
        }
        /// <summary>
        /// Registered only when the owner enables it in the constructor. The effect is None unless
        /// the cursor is over a gallery item. Over an item, the WinForms data object is unwrapped
        /// and Move is offered. While no form floats, the parameters are sent to that item's form,
        /// which may change the effect or ask to expand; expanding floats the form under the
        /// cursor.
        /// </summary>
        internal void DoDragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
            DragSelectedPart = fMainParts.FindPart(GetMouseCursorPos());
            if (tempFormHandle != IntPtr.Zero)
            {
                ObdelixDragOverMinimizedParams tmpParam = new ObdelixDragOverMinimizedParams();
                tmpParam.KeyState = e.KeyState;
                tmpParam.pt = WindowsAPI.GetApiPoint(e.X, e.Y);
                // The COM data object is reached by reading two nested private innerData fields of
                // the WinForms DataObject wrappers through reflection.
                object data = e.Data.GetType().InvokeMember("innerData", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, null, e.Data, null);
                object dataObject = data.GetType().InvokeMember("innerData", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField, null, data, null);
                tmpParam.DataObject = Marshal.GetIUnknownForObject(dataObject);
                tmpParam.Effect = (int)DragDropEffects.Move;
                e.Effect = DragDropEffects.Move;
                tmpParam.Expand = false;
                if (FloatingFormHandle == IntPtr.Zero)
                {
                    // The receiver writes into the same buffer, so the structure is read back only
                    // when it answers resOk. The buffer is freed in finally.
                    IntPtr lptr = Marshal.AllocHGlobal(Marshal.SizeOf(tmpParam));
                    try
                    {
                        Marshal.StructureToPtr(tmpParam, lptr, false);
                        if (SubclassMessages.msgDragOverMinimized.SendMessage(tempFormHandle, IntPtr.Zero, lptr) == (IntPtr)SubclassMessages.resOk)
                        {
                            tmpParam = (ObdelixDragOverMinimizedParams)Marshal.PtrToStructure(lptr, typeof(ObdelixDragOverMinimizedParams));
                            e.Effect = (DragDropEffects)tmpParam.Effect;
                            if (tmpParam.Expand)
                            {
                                SelectedPart = DragSelectedPart;
                                DoActionShowForm(SelectedPart, null);
                                e.Effect = DragDropEffects.Move;
                            }
                        }
                    }
                    finally
                    { Marshal.FreeHGlobal(lptr); }
                }
                // GetIUnknownForObject adds a reference, and this Release balances it.
                if (tmpParam.DataObject != IntPtr.Zero)
                    Marshal.Release(tmpParam.DataObject);
                // The data object pulled out by reflection stays with WinForms, which reuses it for
                // the later drag-over and drop events of the same drag.

            }
        }
        /// <summary>
        /// A drop ends the drag by closing any floating form.
        /// </summary>
        internal void DoDragDrop(object sender, DragEventArgs e)
        {
            FloatingFormHandle = IntPtr.Zero;
        }
        /// <summary>
        /// Moves to the previous form in the container. The menu item is marked as default, which
        /// DrawMenuItem shows in bold, and the owner extracts that index. Nothing happens at index
        /// 0 or below.
        /// </summary>
        internal void DoActionSelectBack(object sender, EventArgs e)
        {
            if (ObdelixControl != null)
            {
                int i = fContainer.GetIndex(ObdelixControl.FormParam);
                if (i > 0)
                {
                    ListControl.MenuItems[i - 1].DefaultItem = true;
                    ObdelixControl.ObdelixExtract(i - 1);
                }
            }
        }
        /// <summary>
        /// Moves to the next form. Nothing happens when the current form is already the last one.
        /// </summary>
        internal void DoActionSelectNext(object sender, EventArgs e)
        {
            if (ObdelixControl != null)
            {
                int i = fContainer.GetIndex(ObdelixControl.FormParam);
                if (i < fContainer.Count - 1)
                {
                    ListControl.MenuItems[i + 1].DefaultItem = true;
                    ObdelixControl.ObdelixExtract(i + 1);
                }
            }
        }
        /// <summary>
        /// Opens the form list just right of the part's bottom-right corner, aligned to the left.
        /// </summary>
        internal void DoActionMenuOpen(object sender, EventArgs e)
        {
            ObdelixPanePart Sender = sender as ObdelixPanePart;
            if (Sender != null)
            {
                Rectangle rect = Sender.fBounds;
                Point falign = new Point(rect.Bottom, rect.Right);
                WindowsAPI.ClientToScreen(Handle, ref falign);
                ListControl.ShowAlign(this, new Point(rect.Right + 1, rect.Bottom), LeftRightAlignment.Left);
            }
        }
        /// <summary>
        /// Posts the close-button click to the receiver named in the owner's app window property,
        /// with the owner's handle as WParam.
        /// </summary>
        internal void DoActionCloseForm(object sender, EventArgs e)
        {
            if (fObdelixControl != null)
            {
                AppWindowProperty propRef = fObdelixControl.fAppWindowProperty;
                WindowsAPI.PostMessage(propRef.ReceiverHandle, (int)SubclassMessages.msgObdelixCloseButtonClick, fObdelixControl.Handle, IntPtr.Zero);
            }
        }
        /// <summary>
        /// Toggles the pane. A normal pane is minimized. A minimized pane first closes its floating
        /// form, then sends that form obdelixResSetPropsInitializeExplorer and releases floating on
        /// resOk. When nothing was floating, or the owner itself was, it activates the owner
        /// instead. Hidden panes are left as they are.
        /// </summary>
        internal void DoActionMinimize(object sender, EventArgs e)
        {
            if (ObdelixControl != null)
            {
                // The host is locked before the state changes and is unlocked later by the posted
                // obdelixAllowRedrawPane command. It is not unlocked here, so the relayout that
                // follows is painted once.
                WindowsAPI.LockWindowUpdate(HostHandle);
                SubclassMessages.msgObdelixCommand.PostMessage(ObdelixHandle, (IntPtr)TObdelixOperation.obdelixAllowRedrawPane, IntPtr.Zero);
                switch (ObdelixControl.FormRegion.State)
                {
                    case ObdelixInternalRegionState.ssNormal:
                        ObdelixControl.SetFormRegionState(ObdelixInternalRegionState.ssMinimized);
                        break;
                    case ObdelixInternalRegionState.ssMinimized:
                        IntPtr hWnd = fFloatingFormHandle;
                        FloatingFormHandle = IntPtr.Zero;
                        if (hWnd != IntPtr.Zero && hWnd != ObdelixControl.Handle)
                        {
                            if ((int)SubclassMessages.msgObdelixCommand.SendMessage(hWnd, (IntPtr)TObdelixOperation.obdelixResSetPropsInitializeExplorer, IntPtr.Zero) == (int)SubclassMessages.resOk)
                            {
                                ObdelixControl.ReleaseFloating();
                            }
                        }
                        else
                        {
                            ObdelixControl.Activate();
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Clicking a gallery item toggles its form. The form that is floating now is hidden again.
        /// Another form floats if it answers msgSupportMinimize with resOk; otherwise the pane
        /// hides and the owner extracts the item. An index outside the container uses the owner's
        /// handle and passes −1 to ObdelixExtract. The item is marked selected while a form floats
        /// and up otherwise. sender must be a gallery item.
        /// </summary>
        internal void DoActionShowForm(object sender, EventArgs e)
        {
            IntPtr hWnd = IntPtr.Zero;
            int itemIndex = -1;
            if (ObdelixControl != null)
            {
                itemIndex = (sender as ObdelixPanePartGalleryItem).IndexOf();
                ObdelixContainerForm fPaneItem = null;
                if (GetPaneItem(itemIndex, ref fPaneItem))
                    hWnd = fPaneItem.Param.FormHandle;
                else
                {
                    hWnd = ObdelixControl.Handle;
                    itemIndex = -1;
                }
            }
            if (hWnd == FloatingFormHandle)
            {
                FloatingFormHandle = IntPtr.Zero;
            }
            else
            {
                if ((int)SubclassMessages.msgSupportMinimize.SendMessage(hWnd, IntPtr.Zero, IntPtr.Zero) == (int)SubclassMessages.resOk)
                {
                    FloatingFormHandle = hWnd;
                }
                else
                {
                    FloatingFormHandle = IntPtr.Zero;
                    Hide();
                    if (ObdelixControl != null)
                        ObdelixControl.ObdelixExtract(itemIndex);
                }
            }
            if (FloatingFormHandle != IntPtr.Zero)
                (sender as ObdelixPanePartGalleryItem).State = ObdelixTaskPaneButtonState.isSelected;
            else
                (sender as ObdelixPanePartGalleryItem).State = ObdelixTaskPaneButtonState.isUp;
        }
        /// <summary>
        /// Toggles between normal and hidden under a lock on the app window's parent, which is
        /// released in finally. Minimized panes are left alone. Hiding moves keyboard focus to the
        /// host when the host is visible.
        /// </summary>
        internal void DoActionHide(object sender, EventArgs e)
        {
            if (fAppWindow != null)
            {
                ObdelixLockWindowUpdate(fAppWindow.Parent);
            }
            try
            {
                switch (fObdelixControl.FormRegion.State)
                {
                    case ObdelixInternalRegionState.ssHidden:
                        fObdelixControl.SetFormRegionState(ObdelixInternalRegionState.ssNormal);
                        break;
                    case ObdelixInternalRegionState.ssNormal:
                        fObdelixControl.SetFormRegionState(ObdelixInternalRegionState.ssHidden);
                        if (WindowsAPI.IsWindowVisible(HostHandle))
                            WindowsAPI.SetFocus(HostHandle);
                        break;
                }
            }
            finally
            {
                ObdelixLockWindowUpdate(IntPtr.Zero);
            }
        }
        /// <summary>
        /// On every call, checks that User32 exports SetLayeredWindowAttributes, and stops with a
        /// warning if it does not. On the first move of a drag it picks the form to drag. In a
        /// minimized pane this is the selected gallery item's form, or the owner's form for an
        /// index outside the container. In a normal pane it is the owner, unless the owner is a
        /// client region. Only parts with EnableDrag start a drag. Later moves are passed on while
        /// the container is visible, and a failure disposes the container before rethrowing.
        /// </summary>
        internal void DoActionDraggingForm(Point MouseOffset)
        {
            try
            {
                bool IsSupport = false;
                IntPtr hUser = WindowsAPI.LoadLibrary("User32");
                if (hUser != IntPtr.Zero)
                {
                    IsSupport = WindowsAPI.GetProcAddress(hUser, "SetLayeredWindowAttributes") != IntPtr.Zero;
                    WindowsAPI.FreeLibrary(hUser);
                }
                if (!IsSupport)
                {
                    Log.AddWarning("Extensions DragAndDrop not supported in this version Windows.");
                    return;
                }
                if (dragContainer == null)
                {
                    IntPtr AliasHandle = IntPtr.Zero;
                    if (SelectedPart != null)
                    {
                        if (IsMinimizedState())
                        {
                            if (SelectedPart.EnableDrag && SelectedPart is ObdelixPanePartGalleryItem)
                            {
                                int itemIndex = (SelectedPart as ObdelixPanePartGalleryItem).IndexOf();
                                ObdelixContainerForm fPaneItem = null;
                                if (GetPaneItem(itemIndex, ref fPaneItem))
                                    AliasHandle = fPaneItem.Param.FormHandle;
                                else if (ObdelixControl != null)
                                    AliasHandle = ObdelixControl.ObdelixHandle;
                            }
                        }
                        else
                        {
                            if (ObdelixControl != null)
                                if (SelectedPart.EnableDrag && !ObdelixControl.IsClientLayout)
                                    AliasHandle = ObdelixControl.ObdelixHandle;
                        }
                    }
                    if (AliasHandle != IntPtr.Zero)
                    {
                        // Any floating form is released before the drag container is created for
                        // the chosen handle.
                        if (ObdelixControl != null)
                        ObdelixControl.ReleaseFloating();
                        if (dragContainer == null)
                        {
                            dragContainer = new ObdelixRegionDragContainer(this, AliasHandle);
                        }
                        dragContainer.MousePassing(MouseOffset);
                    }
                }
                else
                {
                    if (dragContainer.Visible)
                        dragContainer.MousePassing(MouseOffset);
                }
            }
            catch(Exception fault)
            {
                if (dragContainer != null)
                {
                    dragContainer.Dispose();
                    dragContainer = null;
                }
                throw fault;
            }
        }
        /// <summary>
        /// Lets the container handle the release, then disposes it in finally so a throwing handler
        /// still ends the drag.
        /// </summary>
        internal void DoActionStopDragging()
        {
            if (dragContainer != null)
            {
                try
                {
                    dragContainer.DoMouseSelect(null, null);
                }
                finally
                {
                    dragContainer.Dispose();
                    dragContainer = null;
                }
            }
        }
        /// <summary>
        /// Drops the cached skin so the next access loads the new theme's image, and takes the
        /// border color from it. It marks the canvas dirty, refreshes the app window for hosts from
        /// v2010 on, and invalidates the pane when it is visible.
        /// </summary>
        internal override void DoThemeChanged()
        {
            base.DoThemeChanged();
            if (fSkinResourceBitmap != null)
            {
                fSkinResourceBitmap.Dispose();
                fSkinResourceBitmap = null;
            }
            InitSkinColors();
            CanvasChanged();
            if (this.AppVersion >= OBDELIXHostVersion.v2010 && fAppWindow != null)
            {
                fAppWindow.ObdelixRefresh();
            }
            if (Visible) Invalidate();
        }
        /// <summary>
        /// Compares the window's actual bounds, relative to the parent's client area, with
        /// ScreenPos. It repositions the window when they differ, when fNeedResize is set, or when
        /// checkIgnore forces it. After the move, the owner resizes, and the floating form of a
        /// minimized pane receives msgSetFloatingPos.
        /// </summary>
        internal virtual void DoResize(bool checkIgnore)
        {
            WindowsAPI.WINDOWPOS wndPosition = new WindowsAPI.WINDOWPOS();
            WindowsAPI.RECT winRect;
            WindowsAPI.GetWindowRect(ObdelixHandle, out winRect);
            WindowsAPI.WINDOWINFO parentInfo;
            WindowsAPI.GetWindowInfo(WindowsAPI.GetParent(ObdelixHandle), out parentInfo);
            // GetWindowRect returns screen coordinates, and subtracting the parent's client origin
            // converts them to parent client coordinates. Example: a parent client area at (50,
            // 80) and a window at (60, 100) give (10, 20).
            WindowsAPI.OffsetRect(ref winRect, -parentInfo.rcClient.Left, -parentInfo.rcClient.Top);
            if ((winRect.Left != ScreenPos.x) || (winRect.Top != ScreenPos.y) || (Width != ScreenPos.cx) || (Height != ScreenPos.cy))
            {
                fNeedResize = true;
            }
            if (checkIgnore || fNeedResize)
            {
                CanvasChanged();
                fNeedResize = false;
                WindowsAPI.SetWindowPosAndRestoreStyle(ObdelixHandle, PositionInZOrder, ScreenPos.x, ScreenPos.y, ScreenPos.cx, ScreenPos.cy, ScreenPos.flags);
                if (fObdelixControl != null)
                {
                    fObdelixControl.DoResize();
                    if (IsMinimizedState() && (int)FloatingFormHandle > 0)
                    {
                        IntPtr lptr = Marshal.AllocHGlobal(Marshal.SizeOf(wndPosition));
                        Marshal.StructureToPtr(wndPosition, lptr, false);
                        WindowsAPI.SendMessage(FloatingFormHandle, (int)SubclassMessages.msgSetFloatingPos, IntPtr.Zero, lptr);
                        Marshal.FreeHGlobal(lptr);
                    }
                }
            }
        }
        internal virtual void DoAfterResize()
        {
            UpdateAppScrollBar();
        }
        /// <summary>
        /// Draws width nested 3D borders. Each Inflate shrinks a rectangle that earlier passes have
        /// already shrunk, so for width 3 the insets are 0, 1 and 3.
        /// </summary>
        internal void DrawFrame3D(Graphics dc, Rectangle rect, int width, Border3DStyle style, Border3DSide sides)
        {
            if (width == 0) return;
            Rectangle tmpRect = new Rectangle(rect.Location, rect.Size);
            tmpRect.Width += 1;
            tmpRect.Height += 1;
            for (int I = 0; I < width; I++)
            {
                tmpRect.Inflate(-I, -I);
                ControlPaint.DrawBorder3D(dc, tmpRect, style, sides);
            }
        }
        /// <summary>
        /// Same nesting as DrawFrame3D: the rectangle is reused, so the insets add up across
        /// passes.
        /// </summary>
        internal void DrawFrame(Graphics dc, Rectangle rect, int width, Color BorderColor, ButtonBorderStyle style)
        {
            if (width == 0) return;
            Rectangle tmpRect = new Rectangle(rect.Location, rect.Size);
            for (int I = 0; I < width; I++)
            {
                tmpRect.Inflate(-I, -I);
                ControlPaint.DrawBorder(dc, tmpRect, BorderColor, style);
            }
        }
        /// <summary>
        /// Unlike the ButtonBorderStyle overload, each pass starts from the original rectangle.
        /// Width 3 gives insets 0, 1 and 2, a solid band.
        /// </summary>
        internal void DrawFrame(Graphics dc, Rectangle rect, int width, Color BorderColor)
        {
            Pen fPen = new Pen(BorderColor);
            if (width == 0) return;
            for (int I = 0; I < width; I++)
            {
                Rectangle tmpRect = new Rectangle(rect.Location, rect.Size);
                tmpRect.Inflate(-I, -I);
                dc.DrawRectangle(fPen, tmpRect);
            }
            fPen.Dispose();
        }
        /// <summary>
        /// Frames the whole window, including its non-client area, with a one-pixel line in the
        /// window border color.
        /// </summary>
        internal void DrawWindowFrame(IntPtr handle)
        {
            IntPtr dc = WindowsAPI.GetWindowDC(handle);
            Graphics graph = Graphics.FromHdc(dc);
            WindowsAPI.RECT tmpRect;
            WindowsAPI.GetWindowRect(handle, out tmpRect);
            WindowsAPI.OffsetRect(ref tmpRect, -tmpRect.Left, -tmpRect.Top);
            DrawFrame(graph, new Rectangle(0, 0, tmpRect.Right - 1, tmpRect.Bottom - 1), 1, fWndColor.Border);
            graph.Dispose();
            WindowsAPI.ReleaseDC(handle, dc);
        }
    
        /// <summary>
        /// Draws a solid border through ControlPaint.DrawBorder, with per-side widths taken from
        /// sides; sides not chosen get width 0.
        /// </summary>
        internal void DrawFrame(Graphics dc, Rectangle rect, int width, Color BorderColor, Border3DSide sides)
        {
            int leftWidth = 0;
            int topWidth = 0;
            int rightWidth = 0;
            int bottomWidth = 0;
            if ((sides & Border3DSide.Left) > 0)
            {
                leftWidth = width;
            }
            else
            if ((sides & Border3DSide.Right) > 0)
            {
                rightWidth = width;
            }
            else
            if ((sides & Border3DSide.Top) > 0)
            {
                topWidth = width;
            }
            else
            if ((sides & Border3DSide.Bottom) > 0)
            {
                bottomWidth = width;
            }
            else
            if ((sides & Border3DSide.All) > 0)
            {
                leftWidth = width;
                topWidth = width;
                rightWidth = width;
                bottomWidth = width;
            }
            ControlPaint.DrawBorder(dc, rect, BorderColor, leftWidth, ButtonBorderStyle.Solid, BorderColor, topWidth, ButtonBorderStyle.Solid, BorderColor, rightWidth, ButtonBorderStyle.Solid, BorderColor, bottomWidth, ButtonBorderStyle.Solid);
        }
        internal void DrawDots(Graphics dc, Rectangle rect)
        {
            DrawDots(dc, rect, true, false);
        }
    
        /// <summary>
        /// Draws a grip of up to five dots spaced 4 pixels apart along the rectangle, centered
        /// across it. Example, vertical 6 × 30: step = Math.Round(24 / 4.0) = 6, capped to 5;
        /// offset = Math.Round(10 / 2.0) = 5; cnt = Math.Round(1.5) = 2. The dots start at (2, 5),
        /// (2, 9) and so on up to (2, 21). Pressed dots are dark 2 × 2 squares shifted one pixel;
        /// raised dots have light upper-left and dark lower-right pixels.
        /// </summary>
        internal void DrawDots(Graphics dc, Rectangle rect, bool Vertical, bool Pressed)
        {
            Color BorderColor = Color.FromArgb(95, 95, 95);
            int cnt = 0;
            int step = 0;
            int offset = 0;
            if (Vertical)
            {
                Double fStep = (rect.Height - 6) / 4.0;
                step = (int)Math.Round(fStep);
                if (step > 5) step = 5;
                fStep = (rect.Height - step * 4) / 2.0;
                offset = (int)Math.Round(fStep);
                fStep = (rect.Width - 3) / 2.0;
                cnt = (int)Math.Round(fStep);
            }
            else
            {
                Double fStep = (rect.Width - 6) / 4.0;
                step = (int)Math.Round(fStep);
                if (step > 5) step = 5;
                fStep = (rect.Width - step * 4) / 2.0;
                cnt = (int)Math.Round(fStep);
                fStep = (rect.Height - 3) / 2.0;
                offset = (int)Math.Round(fStep);
            }
            if (rect.Width > 0 && rect.Height > 0)
            {
                // A new bitmap starts fully transparent, and MakeTransparent on its first pixel
                // keeps the unset pixels see-through.
                Bitmap fBitMap = new Bitmap(rect.Width, rect.Height);
                fBitMap.MakeTransparent(fBitMap.GetPixel(0, 0));
                for (int I = 0; I < step; I++)
                {
                    int xx;
                    int yy;
                    if (Vertical)
                    {
                        xx = cnt;
                        yy = offset + I * 4;
                    }
                    else
                    {
                        yy = offset;
                        xx = cnt + I * 4;
                    }
                    if (Pressed)
                    {
                        if (Vertical)
                        {
                            xx += 1;
                        }
                        else
                        {
                            yy += 1;
                        }
                        fBitMap.SetPixel(xx, yy, BorderColor);
                        fBitMap.SetPixel(xx + 1, yy, BorderColor);
                        fBitMap.SetPixel(xx, yy + 1, BorderColor);
                        fBitMap.SetPixel(xx + 1, yy + 1, BorderColor);
                    }
                    else
                    {
                        fBitMap.SetPixel(xx, yy, SystemColors.Window);
                        fBitMap.SetPixel(xx + 1, yy, SystemColors.Window);
                        fBitMap.SetPixel(xx, yy + 1, SystemColors.Window);
                        fBitMap.SetPixel(xx + 1, yy + 1, SystemColors.Control);
                        fBitMap.SetPixel(xx + 2, yy + 1, BorderColor);
                        fBitMap.SetPixel(xx + 1, yy + 2, BorderColor);
                        fBitMap.SetPixel(xx + 2, yy + 2, BorderColor);
                    }
                }
                dc.DrawImage(fBitMap, rect);

                if (fBitMap != null)
                {
                    fBitMap.Dispose();
                }
            }
        }
        /// <summary>
        /// Themed mode fills with the window background color, and simple mode with the system
        /// control color.
        /// </summary>
        internal virtual void DrawBackGround(Graphics dc, Rectangle rect, DrawMode mode)
        {
            SolidBrush fBrush = null;
            if (mode == DrawMode.drwThemed)
                fBrush = new SolidBrush(fWndColor.Background);
            else
                fBrush = new SolidBrush(SystemColors.Control);
            dc.FillRectangle(fBrush, rect);
            fBrush.Dispose();
        }
        /// <summary>
        /// Smoothing is turned off for the fill and restored afterwards, so the caller's setting is
        /// unchanged.
        /// </summary>
        internal virtual void DrawBackGround(Graphics dc, Rectangle rect, Color color)
        {
            SolidBrush fBrush = null;
            fBrush = new SolidBrush(color);
            SmoothingMode oldSmoothingMode = dc.SmoothingMode;
            dc.SmoothingMode = SmoothingMode.None;
            dc.FillRectangle(fBrush, rect);
            dc.SmoothingMode = oldSmoothingMode;
            fBrush.Dispose();
        }
        /// <summary>
        /// The new design draws the header from skin regions and overlays a half-transparent focus
        /// image while the header is highlighted. The old design fills from strips of
        /// ThemeResourceBitmap in themed mode, or with a flat color, and then draws the frame.
        /// </summary>
        internal virtual void DrawPane(Graphics dc, Rectangle rect, DrawMode mode, int BorderSize)
        {
            if (NewDesign)
            {
                Rectangle indent = new Rectangle() ;
                Rectangle tmpRect = new Rectangle(rect.Left, rect.Top, rect.Width - 1, rect.Height - 1);
                DrawImageByParts(dc, tmpRect, GetSkinRect(ObdelixSkinPartKind.Header, ObdelixTaskPaneButtonState.isUp, ref indent), indent);
                if (IsHeaderHighlight())
                {
                    tmpRect.Inflate(-1, -1);
                    DrawImageByParts(dc, tmpRect, GetSkinRect(ObdelixSkinPartKind.Button, ObdelixTaskPaneButtonState.isFocused, ref indent), indent, 0.5f);
                }
            }
            else
            {
                if (ThemeResourceBitmap != null && mode == DrawMode.drwThemed)
                {
                    Point imp;
                    if (!IsHeaderHighlight())
                    {
                        if (ThemeIndex >= ThemeColorIndex.Office2013_White)
                        {
                            Rectangle tmpRect = new Rectangle(rect.Left, rect.Top, rect.Width - 1, rect.Height);
                            SmoothingMode oldSmoothingMode = dc.SmoothingMode;
                            dc.SmoothingMode = SmoothingMode.None;
                            switch (ThemeIndex)
                            {
                                case ThemeColorIndex.Office2010_Blue:
                                    imp = new Point(60, 90);
                                    break;
                                case ThemeColorIndex.Office2010_Silver:
                                    imp = new Point(130, 90);
                                    break;
                                case ThemeColorIndex.Office2010_Black:
                                    imp = new Point(60, 117);
                                    break;
                                default:
                                    imp = new Point(60, 90);
                                    break;
                            }
                            // Stretches a 64 × 24 source block over the rectangle with smoothing
                            // off.
                            dc.DrawImage(ThemeResourceBitmap, tmpRect, imp.X, imp.Y, 64, 24, GraphicsUnit.Pixel);
                            dc.SmoothingMode = oldSmoothingMode;
                        }
                        else
                        {
                            // A 1 × 26 column chosen by the theme index is tiled across the width
                            // and scaled vertically by DPIratio. Negative indices use column 0.
                            imp = new Point((int)ThemeIndex, 0);
                            if (imp.X <= 0) imp.X = 0;
                            ImageAttributes ImgAttr = new ImageAttributes();
                            TextureBrush TextureBrush = new TextureBrush(ThemeResourceBitmap, new Rectangle(imp.X, 0, 1, 26));
                            TextureBrush.TranslateTransform(0, rect.Top);
                            TextureBrush.ScaleTransform(1, (float)DPIratio);
                            dc.FillRectangle(TextureBrush, rect.X, rect.Y, rect.Width, rect.Height);
                            TextureBrush.Dispose();
                        }
                    }
                    else
                    {
                        // Highlighted headers use a different 1-pixel column, chosen by theme.
                        if (ThemeIndex == ThemeColorIndex.Office2010_Black)
                            imp = new Point(6, 0);
                        else
                            imp = new Point(5, 0);

                        TextureBrush TextureBrush = new TextureBrush(ThemeResourceBitmap, new Rectangle(imp.X, 0, 1, 26));
                        TextureBrush.TranslateTransform(0, rect.Top);
                        TextureBrush.ScaleTransform(1, (float)DPIratio);
                        dc.FillRectangle(TextureBrush, rect.X, rect.Y, rect.Width - 1, rect.Height);
                        TextureBrush.Dispose();
                    }
                }
                else
                {
                    DrawBackGround(dc, rect, mode);
                }
                DrawPaneFrame(dc, rect, BorderSize, mode);
            }
        }

        /// <summary>
        /// Chooses themed or simple drawing from the preset, and the minimized or normal variant
        /// from the region state. Other presets draw nothing.
        /// </summary>
        internal void DrawPane(Graphics dc, Rectangle rect)
        {
            switch (fPreset)
            {
                case ObdelixTaskPanePreset.tpsXP:
                    if (IsMinimizedState())
                        DrawPaneMinimize(dc, rect, DrawMode.drwThemed, 1);
                    else
                        DrawPane(dc, rect, DrawMode.drwThemed, 1);
                    break;
                case ObdelixTaskPanePreset.tpsDefault:
                    if (IsMinimizedState())
                        DrawPaneMinimize(dc, rect, DrawMode.drwSimple, 1);
                    else
                        DrawPane(dc, rect, DrawMode.drwSimple, 1);
                    break;
            }
        }
    
        /// <summary>
        /// Fills the background first. The new design draws the header from the skin, using the
        /// minimized header for dock layouts. The old design draws a filled rectangle with a dark
        /// outer outline and a light inner outline; in themed mode the inner line takes the button
        /// border color for one theme.
        /// </summary>
        internal virtual void DrawPaneMinimize(Graphics dc, Rectangle rect, DrawMode mode, int BorderSize)
        {
            DrawBackGround(dc, rect, mode);
            if (NewDesign)
            {
                Rectangle indent = new Rectangle() ;
                Rectangle tmpRect = new Rectangle(rect.Left, rect.Top, rect.Width - 1, rect.Height - 1);
                if (IsDockLayout()) 
                    DrawImageByParts(dc, tmpRect, GetSkinRect(ObdelixSkinPartKind.HeaderMinimize, ObdelixTaskPaneButtonState.isUp, ref indent), indent);
                else
                    DrawImageByParts(dc, tmpRect, GetSkinRect(ObdelixSkinPartKind.Header, ObdelixTaskPaneButtonState.isUp, ref indent), indent);
            }
            else
            {
                SolidBrush fBrush = new SolidBrush(fItemColor.Background);
                Pen fPen = new Pen(fItemColor.Border);
                try
                {
                    if (mode == DrawMode.drwThemed)
                    {
                        dc.FillRectangle(fBrush, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
                        dc.DrawRectangle(fPen, new Rectangle(rect.Left, rect.Top, rect.Width - 1, rect.Height - 1));

                        if (ThemeIndex == ThemeColorIndex.Office2010_Black)
                            fPen.Color = fBtnColor.Border;
                        else
                            fPen.Color = Color.White;
                        dc.DrawRectangle(fPen, new Rectangle(rect.Left + 1, rect.Top + 1, rect.Width - 3, rect.Height - 3));
                    }
                    else
                    {
                        fBrush.Color = SystemColors.Control;
                        dc.FillRectangle(fBrush, rect);
                        fPen.Color = Utils.GetSystemColor(WindowsAPI.SysColor.scShadowColor);
                        dc.DrawRectangle(fPen, new Rectangle(rect.Left, rect.Top, rect.Width - 1, rect.Height - 1));

                        fPen.Color = System.Drawing.Color.White;
                        dc.DrawRectangle(fPen, new Rectangle(rect.Left + 1, rect.Top + 1, rect.Width - 3, rect.Height - 3));
                    }
                }
                finally
                {
                    fBrush.Dispose();
                    fPen.Dispose();
                }
            }
        }
    
        /// <summary>
        /// Nothing is drawn for width 0 or below. In the new design only inspector panes get a
        /// frame. In the old design, simple mode leaves out the bottom edge, and themed mode draws
        /// one pixel taller so the bottom line falls below rect.
        /// </summary>
        internal virtual void DrawPaneFrame(Graphics dc, Rectangle rect, int width, DrawMode mode)
        {
            if (width > 0)
            {
                if (NewDesign)
                {
                    if (fIsInspector)
                        switch (mode)
                        {
                            case DrawMode.drwSimple:
                                DrawFrame3D(dc, rect, width, Border3DStyle.RaisedInner, Border3DSide.Left | Border3DSide.Top | Border3DSide.Right | Border3DSide.Bottom);
                                break;
                            case DrawMode.drwThemed:
                                DrawFrame(dc, rect, width, fWndColor.Border);
                                break;
                        }
                }
                else
                {
                    switch (mode)
                    {
                        case DrawMode.drwSimple:
                            DrawFrame3D(dc, rect, width, Border3DStyle.RaisedInner, Border3DSide.Left | Border3DSide.Top | Border3DSide.Right);
                            break;
                        case DrawMode.drwThemed:
                            DrawFrame(dc, new Rectangle(rect.Left, rect.Top, rect.Width, rect.Height + 1), width, fWndColor.Border);
                            break;
                    }
                }
            }
        }
    
        /// <summary>
        /// Paints the background of one gallery item. The new design draws a skin button for
        /// focused, pressed or selected states, always using the pressed image for the item whose
        /// form floats. A highlighted item at rest gets a half-transparent focus image. The old
        /// design fills the floating item and draws a darker outline, then overlays state or
        /// highlight colors.
        /// </summary>
        internal virtual void DrawGalleryItem(Graphics dc, Rectangle rect, int itemIndex, ObdelixTaskPaneButtonState state, float alpha)
        {
            Rectangle originRect = new Rectangle(rect.Left, rect.Top, rect.Width - 1, rect.Height - 1);
            if (NewDesign)
            {
                Rectangle indent = new Rectangle();
                if (state == ObdelixTaskPaneButtonState.isFocused || state == ObdelixTaskPaneButtonState.isPressed || state == ObdelixTaskPaneButtonState.isSelected)
                {
                    if (IsActiveIndex(itemIndex))
                        DrawImageByParts(dc, originRect, GetSkinRect(ObdelixSkinPartKind.Button, ObdelixTaskPaneButtonState.isPressed, ref indent), indent, alpha);
                    else
                        DrawImageByParts(dc, originRect, GetSkinRect(ObdelixSkinPartKind.Button, state, ref indent), indent, alpha);
                }
                else
                    if (state == ObdelixTaskPaneButtonState.isUp && IsItemHighlight(itemIndex))
                    DrawImageByParts(dc, originRect, GetSkinRect(ObdelixSkinPartKind.Button, ObdelixTaskPaneButtonState.isFocused, ref indent), indent, 0.5f);
            }
            else
            {
                if (IsActiveIndex(itemIndex))
                {
                    Pen Pen = new Pen(Utils.DarkerColor(fBtnColor.FocusedEnd, 10));
                    SolidBrush fBrush = new SolidBrush(fBtnColor.FocusedEnd);
                    dc.FillRectangle(fBrush, originRect);
                    dc.DrawRectangle(Pen, originRect);
                    fBrush.Dispose();
                    Pen.Dispose();
                }
                SolidBrush fBrush1;
                switch (state)
                {
                    case ObdelixTaskPaneButtonState.isFocused:
                        fBrush1 = new SolidBrush(fItemColor.Selected);
                        dc.FillRectangle(fBrush1, originRect);
                        fBrush1.Dispose();
                        break;
                    case ObdelixTaskPaneButtonState.isPressed:
                        fBrush1 = new SolidBrush(fItemColor.Pressed);
                        dc.FillRectangle(fBrush1, originRect);
                        fBrush1.Dispose();
                        break;
                    default:
                        if (IsItemHighlight(itemIndex))
                        {
                            fBrush1 = new SolidBrush(fBtnColor.FocusedEnd);
                            dc.FillRectangle(fBrush1, originRect);
                            fBrush1.Dispose();
                        }
                        break;
                }
            }
        }
    
        /// <summary>
        /// Minimized panes draw no button frame.
        /// </summary>
        internal virtual void DrawPaneButtonFrame(Graphics dc, Rectangle rect, ObdelixTaskPaneButtonState state)
        {
            if (!IsMinimizedState())
            {
                DrawFrame(dc, rect, 1, fBtnColor.Border);
            }
        }
        internal void DrawPaneButton(Graphics dc, Rectangle btnRect, int btnImage, ObdelixTaskPaneButtonState state, System.Windows.Forms.DockStyle style)
        {
            DrawPaneButton(dc, btnRect, btnImage, state, style, 1);
        }
        /// <summary>
        /// Centers imgRect's size in drawRect using integer division. Example: a 21 × 21 area at
        /// (0, 0) and an 11 × 11 image give (5, 5, 11, 11).
        /// </summary>
        internal Rectangle GetImageRect(Rectangle drawRect, Rectangle imgRect)
        {
            return new Rectangle(drawRect.Left + (drawRect.Width - imgRect.Width) / 2, drawRect.Top + (drawRect.Height - imgRect.Height) / 2, imgRect.Width, imgRect.Height);
        }
        /// <summary>
        /// Does nothing for an empty rectangle or when the themed button bitmap is missing. The new
        /// design draws a skin background for focused or pressed states, then the centered glyph,
        /// at half opacity when disabled. The old design takes a 1 × 17 gradient column at x =
        /// theme index × 2, and the 17 × 17 glyph at column 17 × btnImage, row ImgOffset. Disabled
        /// adds 34 to the row; pressed adds 17 and uses the next gradient column. Example: btnImage
        /// 2 pressed with a base offset of 30 gives glyph source (34, 47).
        /// </summary>
        internal virtual void DrawPaneButton(Graphics dc, Rectangle btnRect, int btnImage, ObdelixTaskPaneButtonState state, System.Windows.Forms.DockStyle style, float alpha)
        {
            if (btnRect.IsEmpty) return;
            if (ThemeResourceBitmapT == null) return;
            Rectangle fRect = new Rectangle(btnRect.Left, btnRect.Top, btnRect.Width - 1, btnRect.Height - 1);
            if (NewDesign)
            {
                Rectangle indent = new Rectangle();
                if (state == ObdelixTaskPaneButtonState.isFocused || state == ObdelixTaskPaneButtonState.isPressed)
                {
                    DrawImageByParts(dc, fRect, GetSkinRect(ObdelixSkinPartKind.Button, state, ref indent), indent, alpha);
                }
                Rectangle imgRect = GetSkinRect((ObdelixTaskPaneButton)btnImage, state);
                if (state == ObdelixTaskPaneButtonState.isDisabled)
                    DrawImage(dc, GetImageRect(fRect, imgRect), imgRect, 0.5f);
                else
                    DrawImage(dc, GetImageRect(fRect, imgRect), imgRect);
            }
            else
            {
                int x = (int) ThemeIndex * 2;
                int y = 90;
                if (Preset == ObdelixTaskPanePreset.tpsDefault) y = 120;
                int ImgOffset = 30;
                if (ThemeIndex == ThemeColorIndex.Office2010_Black && !IsHeaderHighlight())
                    ImgOffset = 160;
                int z = 17 * btnImage;
                bool focused = false;
                bool fillBackground = false;
                Color butColor = SystemColors.Control;
                switch (state)
                {
                    case ObdelixTaskPaneButtonState.isDisabled:
                        ImgOffset += 34;
                        break;
                    case ObdelixTaskPaneButtonState.isFocused:
                        focused = true;
                        fillBackground = true;
                        butColor = fBtnColor.FocusedBegin;
                        break;
                    case ObdelixTaskPaneButtonState.isPressed:
                        focused = true;
                        fillBackground = true;
                        butColor = fBtnColor.SelectedBegin;
                        ImgOffset += 17;
                        x = (int) ThemeIndex * 2 + 1;
                        break;
                }
                if (fillBackground)
                {
                    if (ThemeIndex == ThemeColorIndex.Unknown)
                    {
                        SolidBrush fBrush = new SolidBrush(butColor);
                        dc.FillRectangle(fBrush, fRect);
                        fBrush.Dispose();
                    }
                    else
                    {
                        TextureBrush fBrush = new TextureBrush(ThemeResourceBitmapT, new Rectangle(x, y, 1, 17));
                        fBrush.TranslateTransform(0, fRect.Top);
                        // The 17-pixel column is stretched to the button height.
                        fBrush.ScaleTransform(1, btnRect.Height / 17f);
                        dc.FillRectangle(fBrush, fRect);
                        fBrush.Dispose();
                    }
                }
                if (btnImage >= 0)
                {
                    // Centering offsets. Left/Right and Top/Bottom docking replace one of them
                    // with a value based on TaskButtonWidth or TaskButtonHeight, which keeps the
                    // glyph a fixed distance from that edge. Example: a width of 21 gives
                    // Math.Round(2.0) = 2.
                    int dif =  (int)Math.Round((btnRect.Width - 17)/2.0);
                    int dif1 = (int)Math.Round((btnRect.Height - 17)/2.0);
                    switch (style)
                    {
                        case System.Windows.Forms.DockStyle.Left:
                            dif =  (int)Math.Round((TaskButtonWidth - 17)/2.0);
                            fRect = new Rectangle(btnRect.Left + dif, btnRect.Top + dif1, 17, 17);
                            break;
                        case System.Windows.Forms.DockStyle.Right:
                            dif = (int)Math.Round((TaskButtonWidth - 17)/2.0);
            	            fRect = new Rectangle(btnRect.Right - 17 - dif, btnRect.Top + dif1, 17, 17);
            	            break;
                        case System.Windows.Forms.DockStyle.Top:
            	            dif1 = (int)Math.Round((TaskButtonHeight - 17)/2.0);
	                        fRect = new Rectangle(btnRect.Left + dif, btnRect.Top + dif1, 17, 17);
            	            break;
                        case System.Windows.Forms.DockStyle.Bottom:
            	            dif1 = (int)Math.Round((TaskButtonHeight - 17)/2.0);
	                        fRect = new Rectangle(btnRect.Left + dif, btnRect.Bottom - 17 - dif1, 17, 17);
            	            break;
                        default:
                            fRect = new Rectangle(btnRect.Left + dif, btnRect.Top + dif1, 17, 17);
                            break;
            	    }
            	    // Glyph indices beyond the bitmap's width are skipped.
            	    if (z < ThemeResourceBitmapT.Width)
        	            dc.DrawImage(ThemeResourceBitmapT, fRect, new Rectangle(z, ImgOffset, 17, 17), GraphicsUnit.Pixel);
                }
                if (focused)
                {
                    fRect = new Rectangle(btnRect.Left, btnRect.Top, btnRect.Width - 1, btnRect.Height - 1);
                    DrawPaneButtonFrame(dc, fRect, state);
                }
            }
        }

        internal virtual void DrawButtonMinimize(Graphics dc, Rectangle btnRect, int btnImage, ObdelixTaskPaneButtonState state, float alpha)
        {
            DrawPaneButton(dc, btnRect, btnImage, state, DockStyle.None, alpha);
        }

        /// <summary>
        /// Fits the text into the width, or into the height for a vertical pane. It drops trailing
        /// characters and adds an ellipsis until TextExtent reports a fit, so if "Settings" is too
        /// wide, "Setting…", "Settin…" and so on are measured in turn. sz keeps the size of the
        /// last string measured, which is the one drawn. Vertical text is rendered into a temporary
        /// bitmap, made transparent, and rotated 270 degrees for left layouts or 90 for right
        /// layouts.
        /// </summary>
        internal void DrawPaneText(Graphics dc, Rectangle rect, string text, ObdelixTaskPaneButtonState state)
        {
            string newString = text;
            string ST = string.Empty;
            Size sz;
            Font font = GetTextFont();
            Color foreColor = Color.Black;
            if (NewDesign)
            {
                // In the new design the text color depends on the theme, and turns black on
                // focused, pressed or selected items.
                switch (ThemeIndex)
                {
                    case ThemeColorIndex.Office2007_Blue:
                        foreColor = Color.FromArgb(30, 57, 91);
                        break;
                    case ThemeColorIndex.Office2007_Silver:
                        foreColor = Color.FromArgb(59, 59, 59);
                        break;
                    case ThemeColorIndex.Office2010_Blue:
                        foreColor = Color.FromArgb(30, 57, 91);
                        break;
                    case ThemeColorIndex.Office2010_Silver:
                        foreColor = Color.FromArgb(59, 59, 59);
                        break;
                    case ThemeColorIndex.Office2010_Black:
                        foreColor = Color.White;
                        break;
                    case ThemeColorIndex.Office2013_White:
                    case ThemeColorIndex.Office2013_LightGray:
                    case ThemeColorIndex.Office2013_DarkGray:
                        foreColor = Color.FromArgb(59, 59, 59);
                        break;
                }
                if (state == ObdelixTaskPaneButtonState.isFocused || state == ObdelixTaskPaneButtonState.isPressed || state == ObdelixTaskPaneButtonState.isSelected)
                    foreColor = Color.Black;
            }
            else
                if (ThemeIndex == ThemeColorIndex.Office2010_Black && state == ObdelixTaskPaneButtonState.isUp && !IsHeaderHighlight())
                foreColor = Color.White;
            SolidBrush fBrush = new SolidBrush(foreColor);
            int TW;
            if (PaneLayout == ObdelixPaneLayout.plVertical)
                TW = rect.Height;
            else
                TW = rect.Width;
            while (WindowsAPI.TextExtent(newString + ST, dc, font, out sz).Width >= TW)
            {
                ST = "…";
                if (newString.Length > 0)
                    newString = newString.Substring(0, newString.Length - 1);
                else
                    break;
            }
            if (newString.Length > 0)
            {
                // Adds one pixel when the free height is odd. For example, 19 − 13 = 6 adds
                // nothing and 20 − 13 = 7 adds one.
                int fTop = (rect.Height - sz.Height) & 1;
                PointF fPoint = new PointF();
                fPoint.X = rect.Left;
                fPoint.Y = rect.Top + (rect.Height - sz.Height) / 2 + fTop;
                if (PaneLayout == ObdelixPaneLayout.plVertical)
                {
                    Bitmap tmpBitmap = new Bitmap(sz.Width, sz.Height);
                    Graphics backGraph = Graphics.FromImage(tmpBitmap);
                    // The background color is sampled from fPaneBitmap near the top center of
                    // rect, so this path expects dc to draw into that bitmap, as it does during
                    // PaintBitmap. The text is drawn on that color and the color is then keyed
                    // out.
                    Color OldColorKey = fPaneBitmap.GetPixel(rect.Left + rect.Width / 2, rect.Top + 2);
                    TextRenderer.DrawText(backGraph, newString + ST, font, new Point(0, 0), fBrush.Color, OldColorKey);
                    tmpBitmap.MakeTransparent(OldColorKey);
                    int fLeft = (rect.Width - sz.Height) & 1;
                    switch (FormLayout)
                    {
                        case OBDELIXWindowLayout.Left:
                        case OBDELIXWindowLayout.DockLeft:
                            tmpBitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                            dc.DrawImage(tmpBitmap, rect.Left + (rect.Width - tmpBitmap.Width) / 2 + fLeft, rect.Top);
                            break;
                        case OBDELIXWindowLayout.Right:
                        case OBDELIXWindowLayout.DockRight:
                            tmpBitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                            dc.DrawImage(tmpBitmap, rect.Left + (rect.Width - tmpBitmap.Width) / 2, rect.Top);
                            break;
                    }
                    backGraph.Dispose();
                    tmpBitmap.Dispose();
                }
                else
                {
                    dc.DrawString(newString + ST, font, fBrush, fPoint);
                }
            }
            font.Dispose();
            fBrush.Dispose();
        }

        /// <summary>
        /// An index outside the container draws the pane's TaskCaption instead.
        /// </summary>
        internal void DrawPaneTextIndex(Graphics dc, Rectangle rect, int index, ObdelixTaskPaneButtonState state)
        {
            ObdelixContainerForm fPaneItem = null;
            if (GetPaneItem(index, ref fPaneItem))
            {
                string caption = fPaneItem.Param.Caption;
                DrawPaneText(dc, rect, caption, state);
            }
            else
                DrawPaneText(dc, rect, TaskCaption, state);
        }
        /// <summary>
        /// Items without a Bitmap glyph draw nothing, and an index outside the container draws the
        /// owner's icon.
        /// </summary>
        internal void DrawIconIndex(Graphics dc, Rectangle rect, int index)
        {
            Bitmap bitMap;
            ObdelixContainerForm fPaneItem = null;
            if (GetPaneItem(index, ref fPaneItem))
            {
                bitMap = fPaneItem.Glyph as Bitmap;
                if (bitMap != null)
                    dc.DrawImage(bitMap, rect);
            }
            else DrawIcon(dc, rect);
        }

        internal void DrawIcon(Graphics dc, Rectangle rect)
        { 
            if (ObdelixControl != null)
            {
                Bitmap bitMap = fObdelixControl.IconImage;
                if (bitMap != null)
                    dc.DrawImage(bitMap, rect);
            }
        }
    
        /// <summary>
        /// Owner-draws one entry of the form list. The 1 bit of state is DrawItemState.Selected, so
        /// selected or highlighted entries get a filled, outlined box. Other entries get the menu
        /// background and an icon strip 1.2 item heights wide, for example Math.Round(22 × 1.2) =
        /// 26. menuItem.Index indexes fContainer directly, so the menu must follow the container's
        /// order.
        /// </summary>
        internal virtual void DrawMenuItem(Graphics dc, System.Windows.Forms.MenuItem menuItem, Rectangle rect, DrawItemState state)
        {
            int sizeX = TaskIconWidth;
            int sizeY = TaskIconHeight;

            int itemIconSpace = (int)Math.Round(TaskMenuItemHeight * 1.2);
            bool Highlighted = IsItemHighlight(menuItem.Index);

            Graphics fGraph = dc;
            SolidBrush fBrush = new SolidBrush(Color.Black);
            if ((1 & (int)state) == 1 || Highlighted)
            {
                Pen fPen = new Pen(fMenuColor.ItemBorder);
                fBrush.Color = fMenuColor.ItemSelected;
                if (Preset == ObdelixTaskPanePreset.tpsDefault)
                {
                    fBrush.Color = Color.FromArgb(193, 210, 238);
                    fPen.Color = Color.FromArgb(49, 106, 197);
                }
                fGraph.FillRectangle(fBrush, new Rectangle(rect.Left, rect.Top, rect.Width - 1, rect.Height - 1));
                fGraph.DrawRectangle(fPen, new Rectangle(rect.Left, rect.Top, rect.Width - 1, rect.Height - 1));
                fPen.Dispose();
            }
            else
            {
                fBrush.Color = fMenuColor.ItemBackground;
                fGraph.FillRectangle(fBrush, new Rectangle(rect.X, rect.Y, rect.Width, rect.Height));
                fBrush.Color = fMenuColor.ItemIconArea;
                if (Preset == ObdelixTaskPanePreset.tpsDefault)
                {
                    fBrush.Color = SystemColors.Control;
                }
                fGraph.FillRectangle(fBrush, new Rectangle(rect.Left, rect.Top, itemIconSpace, rect.Height));
            }
            int i = menuItem.Index;
            if (i >= 0)
            {
                ObdelixContainerForm fPaneContainer = (ObdelixContainerForm)fContainer[i];
                // Only entries whose form has an app handle get an icon and a caption.
                if (fPaneContainer.Param.AppHandle != IntPtr.Zero)
                {
                    Rectangle fRect;
                    if (fPaneContainer.Glyph is Image)
                    {
                        fRect = new Rectangle(rect.Left + (itemIconSpace - sizeX) / 2, rect.Top + (TaskMenuItemHeight - sizeY) / 2, sizeX, sizeY);
                        fGraph.DrawImage(fPaneContainer.Glyph as Image, fRect);
                    }

                    string caption = fPaneContainer.Param.Caption;
                    WindowsAPI.LogFontStyles LogFontWeight = WindowsAPI.LogFontStyles.FW_NORMAL;
                    FontStyle FontStyle = FontStyle.Regular;
                    if (menuItem.DefaultItem)
                    {
                        LogFontWeight = WindowsAPI.LogFontStyles.FW_BOLD;
                        FontStyle = FontStyle.Bold;
                    }
                    Font fFont = null;
                    // Uses the system menu font when it can be built, bold for the default entry;
                    // otherwise it uses the pane font with the same style.
                    try
                    {
                        fFont = Font.FromLogFont(WindowsAPI.GetSystemFont(WindowsAPI.NCFont.ncMenuFont, LogFontWeight));
                    }
                    catch
                    {
                        fFont = new Font(Font, FontStyle);
                    }
                    SizeF textSize = new SizeF();
                    textSize = fGraph.MeasureString(caption, fFont);
                    PointF fPoint = new PointF();
                    fPoint.X = TaskButtonOffset + rect.Left + itemIconSpace;
                    fPoint.Y = rect.Top + (rect.Height - textSize.ToSize().Height) / 2;
                    fBrush.Color = Color.Black;
                    fGraph.DrawString(caption, fFont, fBrush, fPoint);
                    fFont.Dispose();
                }
            }
            if (fBrush != null) fBrush.Dispose();
        }
        /// <summary>
        /// The new design draws the separator from the skin. The old design draws a dark line and a
        /// light line side by side, inset at both ends: vertical lines in horizontal panes and
        /// horizontal lines in vertical panes.
        /// </summary>
        internal virtual void DrawSeparator(Graphics dc, Rectangle rect)
        {
            if (NewDesign)
                DrawImage(dc, rect, GetSkinRect(ObdelixSkinPartKind.Separator, ObdelixTaskPaneButtonState.isUp));
            else
                {
                    int tWidth = 2;
                    Pen fPen = new Pen(fItemColor.Border);
                    Color borderColor = Color.White;
                    if (ThemeIndex == ThemeColorIndex.Office2010_Black)
                        borderColor = fBtnColor.Border;
                    if (Preset == ObdelixTaskPanePreset.tpsDefault)
                    {
                        fPen.Color = SystemColors.ControlDarkDark;
                        borderColor = Color.White;
                    }
                    switch (PaneLayout)
                    {
                        case ObdelixPaneLayout.plHorizontal:
                            dc.DrawLine(fPen, rect.Left, rect.Top + tWidth - 1, rect.Left, rect.Bottom - tWidth);
                            fPen.Color = borderColor;
                            dc.DrawLine(fPen, rect.Left + 1, rect.Top + tWidth - 1, rect.Left + 1, rect.Bottom - tWidth);
                            break;
                        case ObdelixPaneLayout.plVertical:
                            dc.DrawLine(fPen, rect.Left + tWidth - 1, rect.Top, rect.Right - tWidth, rect.Top);
                            fPen.Color = borderColor;
                            dc.DrawLine(fPen, rect.Left + tWidth - 1, rect.Top + 1, rect.Right - tWidth, rect.Top + 1);
                            break;
                    }
                    fPen.Dispose();
                }
        }
        /// <summary>
        /// Draws a frame depth pixels wide: the skin border color in the new design, a sunken 3D
        /// frame for tpsDefault, and a flat border color for tpsXP.
        /// </summary>
        internal virtual void DrawBorder(Graphics dc, Rectangle rect, int depth)
        {
            if (NewDesign) DrawFrame(dc, rect, depth, fWndColor.Border);
            else
                switch (fPreset)
                {
                    case ObdelixTaskPanePreset.tpsDefault:
                        DrawFrame3D(dc, rect, depth, Border3DStyle.SunkenOuter, Border3DSide.All);
                        break;
                    case ObdelixTaskPanePreset.tpsXP:
                        DrawFrame(dc, rect, depth, fWndColor.Border);
                        break;
                }
        }
        
        /// <summary>
        /// Blends from EndColor at index 0 toward BeginColor. The channel difference is divided by
        /// SplitSize before multiplying, so each step is truncated. Example: begin R 240, end R 160
        /// and SplitSize 6 give 80 / 6 = 13 per step, and 160 + 13 × 3 = 199 at index 3.
        /// </summary>
        private Color GDColor(Color BeginColor, Color EndColor, int index, int SplitSize)
        {
            int newR = EndColor.R + (BeginColor.R - EndColor.R) / SplitSize * index;
            int newG = EndColor.G + (BeginColor.G - EndColor.G) / SplitSize * index;
            int newB = EndColor.B + (BeginColor.B - EndColor.B) / SplitSize * index;
            return Color.FromArgb(newR, newG, newB);
        }
    
        /// <summary>
        /// Paints the splitter area according to the host version. The oldest versions use simple
        /// drawing, v2003 uses themed or simple depending on the inspector, and v2007 draws themed
        /// only for inspector panes. Other versions draw nothing.
        /// </summary>
        internal virtual void DrawSplitter(Graphics dc, Rectangle rect)
        {
            switch (AppVersion)
            {
                case OBDELIXHostVersion.v2000:
                case OBDELIXHostVersion.v2002:
                case OBDELIXHostVersion.vOE6:
                case OBDELIXHostVersion.vOEVista:
                    DrawBackGround(dc, rect, DrawMode.drwSimple);
                    break;
                case OBDELIXHostVersion.v2003:
                    if (fObdelixControl != null && fObdelixControl.IsInspector())
                        DrawBackGround(dc, rect, DrawMode.drwSimple);
                    else
                        DrawBackGround(dc, rect, DrawMode.drwThemed);
                    break;
                case OBDELIXHostVersion.v2007:
                    if (fObdelixControl != null && fObdelixControl.IsInspector()) DrawBackGround(dc, rect, DrawMode.drwThemed);
                    break;
            }
        }
        /// <summary>
        /// Looks for the host's dock window by class names. When it is found with a positive
        /// height, paints from a cached gradient built at that height: a 1-pixel column for side
        /// docks, and the top or bottom color for top and bottom docks. The column is 2 × (theme
        /// index − 10), or 2 × (theme index − 20) for v2010 hosts. Returns false when no usable
        /// dock window is found.
        /// </summary>
        internal bool DrawCTPBackground(Graphics dc, Rectangle rect)
        {
            bool result = false;
            int gradientIndex = 2*((int)ThemeIndex - 10);
            if (AppVersion == OBDELIXHostVersion.v2010) gradientIndex = 2*((int)ThemeIndex - 20);
            IntPtr TaskPanHandle = Utils.FindAnyChildWindow(HostHandle, "MsoDockLeft", "MsoCommandBarDock", false);
            if (TaskPanHandle != IntPtr.Zero)
            {
                result = true;
                WindowsAPI.RECT tmpRect;
                WindowsAPI.GetWindowRect(TaskPanHandle, out tmpRect);
                if (tmpRect.Bottom - tmpRect.Top <= 0) return false;
                UpdateGradientBitmap(tmpRect);
                SmoothingMode oldSmoothingMode = dc.SmoothingMode;
                dc.SmoothingMode = SmoothingMode.None;
                Color brClr = Color.Empty;
                SolidBrush fBrush = null;
                switch (FormLayout)
                {
                    case OBDELIXWindowLayout.DockLeft:
                    case OBDELIXWindowLayout.DockRight:
                        dc.DrawImage(fGradientBitmap, rect, gradientIndex, 0, 1, tmpRect.Bottom - tmpRect.Top, GraphicsUnit.Pixel);
                        break;
                    case OBDELIXWindowLayout.DockTop:
                        brClr = fGradientBitmap.GetPixel(gradientIndex, 1);
                        fBrush = new SolidBrush(brClr);
                        dc.FillRectangle(fBrush, rect.Left, rect.Top, rect.Width, rect.Height);
                        break;
                    case OBDELIXWindowLayout.DockBottom:
                        brClr = fGradientBitmap.GetPixel(gradientIndex, tmpRect.Bottom - tmpRect.Top - 1);
                        fBrush = new SolidBrush(brClr);
                        dc.FillRectangle(fBrush, rect.Left, rect.Top, rect.Width, rect.Height);
                        break;
                }
                dc.SmoothingMode = oldSmoothingMode;
                if (fBrush != null) fBrush.Dispose();
            }
            return result;
        }
        /// <summary>
        /// The gradient is drawn 12 pixels high across the dock's height (200 when that height is
        /// 10 or less), then rotated into a 12-wide column. The cache test compares the rotated
        /// sizes. A 600-pixel dock builds 600 × 12, which is stored as 12 × 600, and a later call
        /// with 600 keeps it.
        /// </summary>
        private void UpdateGradientBitmap(WindowsAPI.RECT ARect)
        {
            Size tSize = new Size(200, 12);
            if (ARect.Bottom - ARect.Top > 10) tSize.Width = ARect.Bottom - ARect.Top;
            if (fGradientBitmap != null)
            {
                if (fGradientBitmap.Width != tSize.Height || fGradientBitmap.Height != tSize.Width)
                {
                    fGradientBitmap.Dispose();
                    fGradientBitmap = null;
                }
                else return;
            }
            if (fGradientBitmap == null)
            {
                fGradientBitmap = new Bitmap(tSize.Width, tSize.Height);
                Graphics backGraph = Graphics.FromImage(fGradientBitmap);
                try
                {
                    backGraph.SmoothingMode = SmoothingMode.None;
                    backGraph.DrawImage(ThemeResourceBitmap, new Rectangle(0, 0, tSize.Width, tSize.Height), 0, 145, 199, 12, GraphicsUnit.Pixel);
                    fGradientBitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                }
                finally
                { backGraph.Dispose(); }
            }
        }
        /// <summary>
        /// Works like DrawCTPBackground for side docks, but takes the slice of the gradient level
        /// with the pane. The pane's screen top minus the dock's top becomes the source row.
        /// Returns false when no dock window is found.
        /// </summary>
        internal bool DrawGradient(Graphics dc, Rectangle rect)
        {
            int gradientIndex = 2 * ((int)ThemeIndex - 10);
            if (AppVersion == OBDELIXHostVersion.v2010) gradientIndex = 2 * ((int)ThemeIndex - 20);
            bool result = false;
            IntPtr TaskPanHandle = Utils.FindAnyChildWindow(HostHandle, "MsoDockLeft", "MsoCommandBarDock", false);
            if (TaskPanHandle != IntPtr.Zero)
            {
                result = true;
                WindowsAPI.RECT tmpRect;
                WindowsAPI.GetWindowRect(TaskPanHandle, out tmpRect);
                UpdateGradientBitmap(tmpRect);
                SmoothingMode oldSmoothingMode = dc.SmoothingMode;
                dc.SmoothingMode = SmoothingMode.None;
                WindowsAPI.RECT gradientRect;
                WindowsAPI.GetWindowRect(ObdelixHandle, out gradientRect);
                WindowsAPI.OffsetRect(ref gradientRect, 0, -tmpRect.Top);
                dc.DrawImage(fGradientBitmap, rect, gradientIndex, gradientRect.Top, 1, gradientRect.Bottom - gradientRect.Top, GraphicsUnit.Pixel);
                dc.SmoothingMode = oldSmoothingMode;
            }
            return result;
        }
        /// <summary>
        /// Narrows rect to the splitter depth, capped at 10 and centered. It draws per-pixel lines
        /// blending two colors when the button is not at rest or the hidden splitter is
        /// highlighted. Dots are drawn last, shifted one pixel for the two black theme indices when
        /// at rest.
        /// </summary>
        internal void DrawSplitterButton(Graphics dc, Rectangle rect, ObdelixTaskPaneButtonState state)
        {
            if (rect.IsEmpty) return;
            bool spLightActive = IsSplitterHighlight();
            int SplitterDepth = 0;
            if (IsHiddenState())
                SplitterDepth = this.SplitterDepth.Collapsed;
            else
                SplitterDepth = this.SplitterDepth.Normal;
            if( SplitterDepth > 10)
                SplitterDepth = 10;
            bool fHorizontal = true;
            switch (FormLayout)
            {
                case OBDELIXWindowLayout.Left:
                case OBDELIXWindowLayout.Right:
                    fHorizontal = true;
                    if (rect.Width > SplitterDepth)
                    {
                        rect.X += (rect.Width - SplitterDepth) / 2;
                        rect.Width = SplitterDepth;
                    }
                    break;
                case OBDELIXWindowLayout.Top:
                case OBDELIXWindowLayout.Bottom:
                    fHorizontal = false;
                    if (rect.Height > SplitterDepth)
                    {
                        rect.Y += (rect.Height - SplitterDepth)/2;
                        rect.Height = SplitterDepth;
                    }
                    break;
            }
            Color Color1 = Color.White;
            Color Color2 = Color.White;
            Pen fPen = new Pen(SystemColors.Control);
            Rectangle  fbtnPos = new Rectangle(rect.Left, rect.Top, rect.Width, rect.Height);
            if (ThemeIndex == ThemeColorIndex.Office2007_Black || ThemeIndex == ThemeColorIndex.Office2010_Black)
            {
            	if (state == ObdelixTaskPaneButtonState.isUp && !IsHiddenState())
            	{
            		if(fHorizontal)
            			fbtnPos.Offset(1, 0);
                    else
            		    fbtnPos.Offset(0, 1);
            	}
            }
            for (int I = 0; I < SplitterDepth; I++)
            {
            int check;
                switch (state)
                {
                    case ObdelixTaskPaneButtonState.isUp:
                        Color1 = GDColor(SystemColors.Control, SystemColors.AppWorkspace, 1, SplitterDepth);
                        Color2 = SystemColors.Control;
                        break;
                    case ObdelixTaskPaneButtonState.isFocused:
                        Color1 = OfficeColor.cl2007StyleBtnSelectedBegin;
                        Color2 = OfficeColor.cl2007StyleBtnFocusedBegin;
                        break;
                    case ObdelixTaskPaneButtonState.isPressed:
                        Color1 = OfficeColor.cl2007StyleBtnSelectedBegin;
                        Color2 = OfficeColor.cl2007StyleBtnFocusedBegin;
                        break;
                }
                if (spLightActive)
                {
                    Color1 = OfficeColor.cl2007StyleBtnSelectedBegin;
                    Color2 = OfficeColor.cl2007StyleBtnFocusedBegin;
                }

                // check is 1 on the first and last lines when the pane is not hidden, which trims
                // those lines by one pixel at both ends.
                check = ((I == 0 || I == SplitterDepth - 1) && !IsHiddenState())?1:0;
                switch (FormLayout)
                {
                    case OBDELIXWindowLayout.Left:
                    case OBDELIXWindowLayout.Right:
                        fHorizontal = true;
                        fPen.Color = GDColor(Color1, Color2, I, SplitterDepth);
                        if (state != ObdelixTaskPaneButtonState.isUp || spLightActive) 
                            dc.DrawLine(fPen, rect.Left + I, rect.Top + check, rect.Left + I, rect.Bottom - check - 1);
                        break;
                    case OBDELIXWindowLayout.Top:
                    case OBDELIXWindowLayout.Bottom:
                        fPen.Color = GDColor(Color1, Color2, I, SplitterDepth);
                        if (state != ObdelixTaskPaneButtonState.isUp || spLightActive) 
                            dc.DrawLine(fPen, rect.Left + check, rect.Top + I, rect.Right - check - 1, rect.Top + I);
                        break;
                }
            }
            DrawDots(dc, fbtnPos, fHorizontal, state == ObdelixTaskPaneButtonState.isPressed);
            fPen.Dispose();
        }
        /// <summary>
        /// Draws the drag feedback with PATINVERT on the parent's window DC, so drawing the same
        /// rectangle twice restores the screen. It is used only while the owner's splitter resizing
        /// is off.
        /// </summary>
        internal virtual void DrawMoveSplitter(Point aPos, Rectangle ARect, bool MoveSplitter)
        {
            if (fAppWindow != null)
            {
                if (!EnableSplitterResize())
                {
                    IntPtr hDc = WindowsAPI.GetWindowDC(fAppWindow.Parent);
                    Size fSize = new Size(ARect.Width, ARect.Height);
                    switch (FormLayout)
                    {
                        case OBDELIXWindowLayout.Left:
                        case OBDELIXWindowLayout.Right:
                            WindowsAPI.PatBlt(hDc, ARect.Left + aPos.X, ARect.Top, fSize.Width + 1, fSize.Height, (int)(WindowsAPI.TernaryRasterOperations.PATINVERT));
                            break;
                        case OBDELIXWindowLayout.Top:
                        case OBDELIXWindowLayout.Bottom:
                            WindowsAPI.PatBlt(hDc, ARect.Left, ARect.Top + aPos.Y, fSize.Width, fSize.Height + 1, (int)(WindowsAPI.TernaryRasterOperations.PATINVERT));
                            break;
                    }
                    WindowsAPI.ReleaseDC(fAppWindow.Parent, hDc);
                }
            }
        }
        internal void DrawFrameSplitter(Graphics dc, Rectangle rect)
        {
            dc.Clear(System.Drawing.Color.DarkGray);
        }
        internal void DrawShadow(Graphics dc, Rectangle rect)
        {
            DrawShadow(dc, rect, ObdelixSkinPartKind.FloatingShadow);
        }
        internal void DrawShadow(Graphics dc, Rectangle rect, ObdelixSkinPartKind kind)
        {
            Rectangle indent = new Rectangle();
            Rectangle tmpRect = new Rectangle(rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
            DrawImageByParts(dc, tmpRect, GetSkinRect(kind, ObdelixTaskPaneButtonState.isUp, ref indent), indent);
        }
        /// <summary>
        /// Fills the four grid lines of a nine-part image. These are the outer edge pushed out by
        /// offset, the inner edge after the left/top indent, the inner edge before the right/bottom
        /// indent, and the far outer edge plus offset + 1.
        /// </summary>
        private void InitEdges(ref Point[] edges, Rectangle R, Rectangle indent, int offset)
        {
            edges[0].X = R.Left - offset;
            edges[0].Y = R.Top - offset;
            edges[1].X = R.Left + indent.Left;
            edges[1].Y = R.Top + indent.Top;
            edges[2].X = R.Right - indent.Right;
            edges[2].Y = R.Bottom - indent.Bottom;
            edges[3].X = R.Right + offset + 1;
            edges[3].Y = R.Bottom + offset + 1;
        }
        /// <summary>
        /// Draws a nine-part skin image as a 3 × 3 grid: corners keep their size, edges stretch in
        /// one direction and the center stretches in both. srcRect holds the destination cell and
        /// dRect the source cell. Example with the Header region and a 6-pixel indent into a
        /// rectangle at (0, 0): the left column reads 5 source pixels from x 37 into 5 destination
        /// pixels from x 0. alpha goes into Matrix33, the color matrix's alpha scale.
        /// </summary>
        internal void DrawImageByParts(Graphics dc, Rectangle rect, Rectangle sourceRect, Rectangle indentRect, float alpha)
        {
            int ELarray = 3;
            ColorMatrix colorMatrix = new ColorMatrix();
            colorMatrix.Matrix33 = alpha;
            Point[] sPoints = new Point[ELarray + 1];
            Point[] dPoints = new Point[ELarray + 1];
            InitEdges(ref sPoints, sourceRect, indentRect, 1);
            Rectangle tmpRect = new Rectangle(rect.Left, rect.Top, rect.Width + ELarray, rect.Height + ELarray);
            InitEdges(ref dPoints, tmpRect, indentRect, 0);
            ImageAttributes attr = new ImageAttributes();
            attr.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
            Rectangle srcRect = new Rectangle();
            Rectangle dRect = new Rectangle();

            for (int z = 0; z < ELarray; z++)
                for (int x = 0; x < ELarray; x++)
                {
                    SetRect(ref srcRect, dPoints[z].X - z, dPoints[x].Y - x, dPoints[z + 1].X - 1 - z, dPoints[x + 1].Y - 1 - x);
                    SetRect(ref dRect, sPoints[z].X + 1, sPoints[x].Y + 1, sPoints[z + 1].X - 1, sPoints[x + 1].Y - 1);
                    dc.DrawImage(SkinResourceBitmap, srcRect, dRect.Left, dRect.Top, dRect.Width, dRect.Height, GraphicsUnit.Pixel, attr);
                }
            attr.Dispose();
        }
        internal void DrawImageByParts(Graphics dc, Rectangle rect, Rectangle sourceRect, Rectangle indentRect)
        {
            DrawImageByParts(dc, rect, sourceRect, indentRect, 1);
        }
        /// <summary>
        /// Draws a skin region stretched into rect, with alpha applied through the color matrix.
        /// </summary>
        internal void DrawImage(Graphics dc, Rectangle rect, Rectangle imgRect, float alpha)
        {
            ColorMatrix colorMatrix = new ColorMatrix();
            colorMatrix.Matrix33 = alpha;
            ImageAttributes attr = new ImageAttributes();
            attr.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
            dc.DrawImage(SkinResourceBitmap, rect, imgRect.Left, imgRect.Top, imgRect.Width, imgRect.Height, GraphicsUnit.Pixel, attr);
            attr.Dispose();
        }

        internal void DrawImage(Graphics dc, Rectangle rect, Rectangle imgRect)
        { 
            dc.DrawImage(SkinResourceBitmap, rect, imgRect.Left, imgRect.Top, imgRect.Width, imgRect.Height, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Shows the close button only when the owner asks for it on the header.
        /// </summary>
        internal bool EnableClose()
        {
            return (ObdelixControl != null) && ObdelixControl.CloseButtonOnHeader;
        }
        /// <summary>
        /// For an index in the container, the item has an icon when its glyph is set. Otherwise the
        /// owner's icon counts, except in a client region or when the icon size is empty.
        /// </summary>
        internal bool EnableIcon(int index)
        {
            bool result = false;
            if (PaneItems != null && PaneItems.Count > 0 && index >= 0 && index < PaneItems.Count)
                result = ((ObdelixContainerForm)PaneItems[index]).Glyph != null;
            else
                if (ObdelixControl != null && ObdelixControl.IconImage != null)
                    result = !ObdelixControl.Icon.Size.IsEmpty && !ObdelixControl.IsClientLayout;
            return result;
        }
        /// <summary>
        /// A normal pane can minimize when the layout is not client and the owner allows the
        /// minimized state. A minimized pane can restore under the same layout rule with the normal
        /// state, or whenever the container's ExistAllowedRegionState(1) is true.
        /// </summary>
        internal bool EnableMinimizeButton()
        {
            bool result = false;
            if (ObdelixControl != null)
            {
                if (IsMinimizedState())
                {
                    result = (ObdelixControl.ObdelixLayout != OBDELIXWindowLayout.Client) && (ObdelixControl.IsRegionStateAllowed(ObdelixInternalRegionState.ssNormal));
                    if (!result && fContainer != null && fContainer.ExistAllowedRegionState(1))
                        result = true;
                }
                else
                    result = (ObdelixControl.ObdelixLayout != OBDELIXWindowLayout.Client) && (ObdelixControl.IsRegionStateAllowed(ObdelixInternalRegionState.ssMinimized));
            }
            return result;
        }
        /// <summary>
        /// True when there is no owner.
        /// </summary>
        internal bool EnableMinimizeRegion()
        {
            return (fObdelixControl == null) || fObdelixControl.EnableMinimizeRegion();
        }
        /// <summary>
        /// Navigation needs at least two forms.
        /// </summary>
        internal bool EnableNavigation()
        {
            return fContainer != null && fContainer.Count > 1;
        }
        /// <summary>
        /// Back is enabled after the first position and next before the last, based on the owner's
        /// form in the container.
        /// </summary>
        internal bool EnableScroll(bool next)
        {
            bool result = false;
            if (ObdelixControl != null)
            {
                if (fContainer != null)
                {
                    if (next)
                        result = (fContainer.GetIndex(ObdelixControl.FormParam) < fContainer.Count - 1);
                    else
                        result = (fContainer.GetIndex(ObdelixControl.FormParam) > 0);
                }
            }
            return result;
        }
        internal bool EnableSplitterResize()
        {
            return (fObdelixControl == null) || fObdelixControl.EnableSize;
        }
        internal virtual bool EnableEffect()
        {
            return false;
        }
        internal virtual bool EnableSeparator()
        {
            return false;
        }
        internal virtual bool EnableUpdateUIState()
        {
            return true;
        }
        /// <summary>
        /// True only for the index of the form that is floating now; false while nothing floats.
        /// </summary>
        internal bool IsActiveIndex(int index)
        {
            int fIndex = -1;
            if (FloatingFormHandle != IntPtr.Zero)
            {
                fIndex = fContainer.GetIndex(FloatingFormHandle);
            }
            return (fIndex >= 0) && (fIndex == index);
        }
        /// <summary>
        /// False when there is no owner.
        /// </summary>
        internal bool IsMinimizedState()
        {
            return (ObdelixControl != null && ObdelixControl.FormRegion.State == ObdelixInternalRegionState.ssMinimized);
        }
        internal bool IsHiddenState()
        {
            return (ObdelixControl != null && ObdelixControl.FormRegion.State == ObdelixInternalRegionState.ssHidden);
        }
        internal bool IsNormalState()
        {
            return (ObdelixControl != null && ObdelixControl.FormRegion.State == ObdelixInternalRegionState.ssNormal);
        }
        /// <summary>
        /// True when the pane is highlighted and index is the form the highlight controller points
        /// to. With an empty container idx stays 0, so only index 0 can match.
        /// </summary>
        internal bool IsItemHighlight(int index)
        {
            bool result = false;
            if (fHighlightController != null)
            {
                int idx = 0;
                if (fContainer.Count > 0)
                {
                    idx = fContainer.GetIndex(fHighlightController.FormHandle);
                }
                result = ((idx >= 0) && (idx == index) && (fHighlighted));
            }
            return result;
        }

        internal bool IsSplitterHighlight()
        {
            return IsHiddenState() && fHighlighted;
        }
        /// <summary>
        /// Only normal panes highlight their header. When the highlight belongs to the owner's own
        /// form and the controller has stopped, the header stays highlighted only while the owner
        /// does not have focus.
        /// </summary>
        internal bool IsHeaderHighlight()
        {
            bool result = false;
            if (IsNormalState())
            {
                if (fHighlightController != null)
                {
                    if(fHighlightController.FormHandle != ObdelixControl.ObdelixHandle)
                        result = fHighlighted;
                    else
                        if (fHighlightController.IsStoped)
                        result = fHighlighted && !ObdelixControl.InstanceFocused;
                    else
                        result = fHighlighted;
                }
            }
            return result;
        }

        /// <summary>
        /// Decided from the base ItemType, not from the owner's layout.
        /// </summary>
        internal bool IsDockLayout()
        {
            return (ItemType == (int)ObdelixItemType.OlExplorerDock);
        }
        internal bool IsDockMinimizedState()
        {
            return (fObdelixControl != null && (IsDockLayout() && fObdelixControl.FormRegion.State == ObdelixInternalRegionState.ssMinimized));
        }
        internal bool IsClientLayout()
        {
            return ((fObdelixControl != null) && (fObdelixControl.IsClientLayout));
        }
        internal bool IsInspectorForm()
        {
            return ((fObdelixControl != null) && (fObdelixControl.IsInspector()));
        }
        /// <summary>
        /// The header shows once the container holds at least the owner's minimum form count. For a
        /// substituted inspector region or a client region, it shows whenever the container is not
        /// empty and has no complete regions.
        /// </summary>
        internal bool IsHeaderVisible()
        {
            if (fObdelixControl != null)
            {
                bool result = fContainer.Count >= fObdelixControl.MinFormOnContainerWhenShowHeader;
                if (fObdelixControl.IsSubstInspectorRegion() || fObdelixControl.IsClientLayout)
                {
                    result = true;
                    if (fContainer.Count > 0)
                    {
                        if (ContainerForm.ExistCompleteRegions()) result = false;
                    }
                    else
                        result = false;
                }
                return result;
            }
            return false;
        }
        internal bool IsSplitterVisible()
        {
            return ((fObdelixControl == null) || (fObdelixControl.IsSplitterVisible()));
        }
        internal bool IsSplitButtonVisible()
        {
            if (fObdelixControl != null)
                return fObdelixControl.FSplitButtonVisible;
            return false;
        }
        internal bool IsRedesignSupport(int version)
        {
            return ((fObdelixControl == null) || (fObdelixControl.IsRedesignSupport(version)));
        }
        /// <summary>
        /// Rebuilds the list menu, forces the next DoResize to reposition, and rebuilds the parts
        /// at the ScreenPos size.
        /// </summary>
        internal void SetItemsList()
        {
            if (fContainer != null && fObdelixControl != null)
                ListControl.UpdateItems(fContainer, ObdelixControl);
            NeedResize();
            RecreateParts(ScreenPos.cx, ScreenPos.cy);
        }
        /// <summary>
        /// Cursor changes apply only to non-minimized panes whose splitter resizing is off.
        /// </summary>
        internal void SetMouseCursor(Cursor ACursor)
        {
            if (!IsMinimizedState())
            {
                if (!EnableSplitterResize())
                    Cursor = ACursor;
            }
        }
        internal void SetSplitterMove(int X, int Y)
        {
            fSplitterMove.X = X;
            fSplitterMove.Y = Y;
        }
        /// <summary>
        /// Reports the user width for left and right layouts, the height for top and bottom, and 0
        /// for client. Other layouts leave ASize unchanged.
        /// </summary>
        internal void GetUserSize(ref int ASize)
        {
            switch (FormLayout)
            {
                case OBDELIXWindowLayout.Left:
                case OBDELIXWindowLayout.DockLeft:
                    ASize = UserWidth;
                    break;
                case OBDELIXWindowLayout.Right:
                case OBDELIXWindowLayout.DockRight:
                    ASize = UserWidth;
                    break;
                case OBDELIXWindowLayout.Top:
                case OBDELIXWindowLayout.DockTop:
                    ASize = UserHeight;
                    break;
                case OBDELIXWindowLayout.Bottom:
                case OBDELIXWindowLayout.DockBottom:
                    ASize = UserHeight;
                    break;
                case OBDELIXWindowLayout.Client:
                    ASize = 0;
                    break;
            }
        }
        
        /// <summary>
        /// Bounds-checked lookup. When it returns false, containerForm keeps its previous value.
        /// </summary>
        internal bool GetPaneItem(int index, ref ObdelixContainerForm containerForm)
        {
            bool result = false;
            if (fContainer != null && fContainer.Count > 0 && index >= 0 && index < fContainer.Count)
            {
                containerForm = (ObdelixContainerForm)fContainer[index];
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Measures with the pane font, not GetTextFont. An index outside the container measures
        /// TaskCaption.
        /// </summary>
        internal Size GetItemTextSize(int index)
        {
            Size ASize;
            ObdelixContainerForm fPaneItem = null;
            Graphics graph = CreateGraphics();
            try
            {
                if (GetPaneItem(index, ref fPaneItem))
                {
                    string caption = fPaneItem.Param.Caption;
                    WindowsAPI.TextExtent(caption, graph, Font, out ASize);
                }
                else
                    WindowsAPI.TextExtent(TaskCaption, graph, Font, out ASize);
            }
            finally
            {
                graph.Dispose();
            }
            return ASize;
        }
        /// <summary>
        /// Cursor position relative to the window's top-left corner, including the non-client area.
        /// This matches the origin used when painting into the window DC.
        /// </summary>
        internal Point GetMouseCursorPos()
        {
            WindowsAPI.POINT cursor = new WindowsAPI.POINT();
            WindowsAPI.GetCursorPos(out cursor);
            WindowsAPI.RECT rect;
            WindowsAPI.GetWindowRect(Handle, out rect);
            cursor.X = cursor.X - rect.Left;
            cursor.Y = cursor.Y - rect.Top;
            return new Point(cursor.X, cursor.Y);
        }
        internal virtual ObdelixSplitMotion GetSplitMotion()
        {
            return ObdelixSplitMotion.traverse;
        }
        /// <summary>
        /// Asks the app window for its position and returns it. The result is an empty rectangle
        /// when there is no app window or the answer is not resOk. The buffer is freed after the
        /// synchronous send.
        /// </summary>
        internal Rectangle GetClipRect()
        {
            Rectangle result = new Rectangle(0,0,0,0);
            if (fAppWindow != null)
            {
                IntPtr a = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WindowsAPI.WINDOWPOS)));
                int retVal = (int)SubclassMessages.msgGetAppWindowPos.SendMessage(fAppWindow.Handle, IntPtr.Zero, a);
                if (retVal == SubclassMessages.resOk)
                {
                    WindowsAPI.WINDOWPOS pos = new WindowsAPI.WINDOWPOS();
                    pos = (WindowsAPI.WINDOWPOS)Marshal.PtrToStructure(a, typeof(WindowsAPI.WINDOWPOS));
                    result.X = pos.x;
                    result.Y = pos.y;
                    result.Width = pos.cx;
                    result.Height = pos.cy;
                }
                Marshal.FreeHGlobal(a);
            }
            return result;
        }

        internal int GetRectHeight(WindowsAPI.RECT R)
        {
            return R.Bottom - R.Top;
        }
        internal int GetRectWidth(WindowsAPI.RECT R)
        {
            return R.Right - R.Left;
        }
        /// <summary>
        /// Only the minimize button has a size here; other kinds leave the values as passed.
        /// Example for dock layouts at DPIratio 1.25: Math.Round(32.5) is 32 by round-half-to-even,
        /// and minus 2 gives 30.
        /// </summary>
        internal virtual void GetButtonSize(ObdelixTaskPaneButton kind, ref int AWidth, ref int AHeight)
        {
            switch (kind)
            {
                case ObdelixTaskPaneButton.Minimize:
                    if(fNewDesign)
                    {
                        if (IsDockLayout())
                            AWidth = (int)Math.Round(26 * DPIratio) - 2;
                        else
                            AWidth = HeaderHeight - 2;
                    }
                    else
                    {
                        int TH = HeaderHeight;
                        if (IsMinimizedState())
                        {
                            AWidth = TH - 4;
                            AHeight = TH - 4;
                        }
                        if (IsDockLayout()) AWidth = (int)Math.Round(26 * DPIratio) - 2;
                    }
                    break;
            }
        }
        /// <summary>
        /// Each call must be paired with EndUpdate; nesting is allowed.
        /// </summary>
        internal void BeginUpdate()
        {
            fUpdateCount++;
        }
        /// <summary>
        /// On the outermost end, repaints only if something marked the canvas dirty, and extra
        /// calls are clamped at zero. Example: two BeginUpdate calls need two EndUpdate calls
        /// before WM_PAINT is posted.
        /// </summary>
        internal void EndUpdate()
        {
            fUpdateCount--;
            if (fUpdateCount <= 0)
            {
                fUpdateCount = 0;
                if (fCanvasChanged)
                {
                    WindowsAPI.PostMessage(Handle, (int)WindowsAPI.WindowsMessages.WM_PAINT, IntPtr.Zero, IntPtr.Zero);
                }
            }
        }
        /// <summary>
        /// Only sets the flag; drawing happens on the next PaintTo.
        /// </summary>
        internal void CanvasChanged()
        {
            fCanvasChanged = true;
        }
        internal void NeedResize()
        {
            fNeedResize = true;
        }
        /// <summary>
        /// Controller calls go through only when the owner supports adjacent windows and the
        /// controller still exists.
        /// </summary>
        internal bool ConnectController()
        {
            bool result = false;
            if (fObdelixControl != null && fObdelixControl.IsSupportAdjacentWindow() && fAppController != null)
            {
                result = fAppController.Connect();
            }
            return result;
        }
        internal void DisconnectController()
        {
            if (fObdelixControl != null && fObdelixControl.IsSupportAdjacentWindow() && fAppController != null)
            {
                fAppController.Disconnect();
            }
        }
        internal void SwapController(IntPtr swapHandle, IntPtr oper, IntPtr param)
        {
            if (fObdelixControl != null && fObdelixControl.IsSupportAdjacentWindow() && fAppController != null)
            {
                fAppController.SwapController(swapHandle, oper, param);
            }
        }
        /// <summary>
        /// Reads an ObdelixBlinkingParam from blinkParamPtr and accepts it only for this pane's
        /// layout. The gallery scrolls to the form when its index is in range, and the highlight
        /// controller starts. Returns whether the layout matched.
        /// </summary>
        internal bool HighlightRequest(IntPtr blinkParamPtr)
        {
            bool result = false;
            ObdelixBlinkingParam blinkParam = (ObdelixBlinkingParam)Marshal.PtrToStructure(blinkParamPtr, typeof(ObdelixBlinkingParam));
            if (blinkParam.Layout == FormLayout)
            {
                result = true;
                if (fHighlightController != null)
                {
                    int index = -1;
                    if (fContainer.Count > 0) index = fContainer.GetIndex(blinkParam.FormHandle);
                    if (StartIndex != index) StartIndex = index;
                    fHighlightController.Initialize(blinkParam);
                }
            }
            return result;
        }
        /// <summary>
        /// Clears the highlight only when it belongs to HLFormHandle; the Highlighted setter
        /// repaints.
        /// </summary>
        internal void ResetHighlight(System.IntPtr HLFormHandle)
        {
            if (fHighlightController != null)
            {
                if (fHighlightController.FormHandle == HLFormHandle)
                {
                    fHighlightController.FormHandle = HLFormHandle;
                    Highlighted = false;
                }
            }
        }
        /// <summary>
        /// With sendRequest, the refresh is posted to the app window, with WParam packing the
        /// layout OR-ed with the kind. Otherwise, picture and caption changes refresh the
        /// container, lay the parts out again with fUpdating set, and paint at once. LighReset
        /// clears the highlight for formHandle.
        /// </summary>
        internal void ContainerRefresh(ObdelixRefreshKind rfKind, bool sendRequest, IntPtr formHandle)
        {
            if ((sendRequest) && (fAppWindow != null))
                SubclassMessages.msgContainerRefresh.PostMessage(fAppWindow.Handle, new IntPtr((int)FormLayout | (int)rfKind), formHandle);
            else
                switch (rfKind)
                {
                    case ObdelixRefreshKind.Picture:
                    case ObdelixRefreshKind.Caption:
                        if (fContainer != null)
                        {
                            fContainer.Refresh(rfKind, formHandle);
                        }
                        if (fMainParts != null)
                        {
                            fUpdating = true;
                            try
                            {
                                fMainParts.Bounds = fMainParts.Bounds;
                            }
                            finally
                            {
                                fUpdating = false;
                            }
                            CanvasChanged();
                            System.IntPtr hDC = WindowsAPI.GetWindowDC(ObdelixHandle);
                            PaintTo(hDC, 0, 0);
                            WindowsAPI.ReleaseDC(ObdelixHandle, hDC);
                        }
                        break;
                    case ObdelixRefreshKind.LighReset:
                        ResetHighlight(formHandle);
                    	break;
                }
        }
  }
}
