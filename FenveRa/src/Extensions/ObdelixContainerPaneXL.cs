/*
 * Adapts a container pane to the host version held in AppVersion. It fixes a z-order position,
 * nudges the pane's and the host window's screen rectangles by single pixels depending on the
 * docking side, and picks the splitter and frame drawing by version. On newer hosts it skips the
 * window-update lock. Initialize calls the base setup first, then derives fNewDesign and Preset
 * and loads skin colors, and DrawPaneFrame later branches on NewDesign.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
    internal class ObdelixContainerPaneXL : ObdelixContainerPane
    {
        public ObdelixContainerPaneXL(ObdelixContainer owner)
            :base(owner)
	    {
	    }

       /// <summary>
       /// Enable and disable requests for the host window are ignored.
       /// </summary>
       internal override void HostEnableWindow(bool enabled)
        {
            //NOP
        }

        internal override bool EnableSeparator()
        {
            //Separator toevoegen
            return true;
        }


        internal override OBDELIXRect PaneOffset
        {
            get
            {
                OBDELIXRect result = base.PaneOffset;
                // Before v2007, any layout except Bottom replaces the base offset entirely with
                // (0,2,0,0) instead of adjusting it.
                if(AppVersion < OBDELIXHostVersion.v2007 && FormLayout != OBDELIXWindowLayout.Bottom)
                {                    
                    result = new OBDELIXRect(0,2,0,0);
                }
                return result;
            }
        }

        internal override IntPtr PositionInZOrder
        {
            get
            {
                // Returns the handle value 1 whatever the pane's state.
                return (IntPtr)1;
            }
        }

        internal override void OffsetPanePosition()
        {
            // Edits ScreenPos and AppWindow.ScreenPos in place. When AppWindow is null, nothing
            // changes in any branch, not even the pane's own rectangle.
            if(AppVersion == OBDELIXHostVersion.v2007)
            {

                if (AppWindow != null)
                {
                    switch (FormLayout)
                    {
                        case OBDELIXWindowLayout.Left:
                            // For v2007 Left, the host window's x rises by 1 and cx falls by 1, so
                            // its right edge stays put. For example, x=10, cx=200 becomes x=11,
                            // cx=199, still ending at 210.
                            ScreenPos.x = ScreenPos.x + 1;
                            AppWindow.ScreenPos.x = AppWindow.ScreenPos.x + 1;
                            AppWindow.ScreenPos.cx = AppWindow.ScreenPos.cx - 1;
                            break;
                        case OBDELIXWindowLayout.Right:
                            // With v2007, the Right and Top adjustments happen only in the hidden
                            // state, and Bottom is not adjusted at all.
                            if (IsHiddenState())
                            {
                                ScreenPos.x = ScreenPos.x - 1;
                                AppWindow.ScreenPos.cx = AppWindow.ScreenPos.cx - 1;
                            }
                            break;
                        case OBDELIXWindowLayout.Top:
                            if (IsHiddenState() == true)
                            {
                                ScreenPos.y = ScreenPos.y + 1;
                                AppWindow.ScreenPos.y = AppWindow.ScreenPos.y + 1;
                                AppWindow.ScreenPos.cy = AppWindow.ScreenPos.cy - 1;
                            }
                            break;
                    }
                }

            }else if( AppVersion == OBDELIXHostVersion.v2010)
            {
                if (AppWindow != null)
                {
                    switch (FormLayout)
                    {
                        case OBDELIXWindowLayout.Left:
                            // For v2010 Left and Right, y moves up 1 while cy grows by 2, so the
                            // pane extends one pixel past both its top and its bottom edge.
                            ScreenPos.x = ScreenPos.x - 1;                            
                            AppWindow.ScreenPos.x = AppWindow.ScreenPos.x - 1;
                            AppWindow.ScreenPos.cx = AppWindow.ScreenPos.cx + 1;
                            ScreenPos.y = ScreenPos.y - 1;
                            ScreenPos.cy = ScreenPos.cy + 2;
                            break;
                        case OBDELIXWindowLayout.Right:                            
                            ScreenPos.x = ScreenPos.x + 1;
                            AppWindow.ScreenPos.cx = AppWindow.ScreenPos.cx + 1;                            
                            ScreenPos.y = ScreenPos.y - 1;
                            ScreenPos.cy = ScreenPos.cy + 2;
                            break;
                        case OBDELIXWindowLayout.Top:                            
                            ScreenPos.y = ScreenPos.y - 1;
                            AppWindow.ScreenPos.y = AppWindow.ScreenPos.y - 1;
                            AppWindow.ScreenPos.cy = AppWindow.ScreenPos.cy + 1;
                            break;
                        case OBDELIXWindowLayout.Bottom:
                            ScreenPos.y = ScreenPos.y + 1;
                            AppWindow.ScreenPos.cy = AppWindow.ScreenPos.cy + 1;                          
                            break;
                    }
                }
            }else
            {
                if (AppWindow != null)
                {
                    switch (FormLayout)
                    {
                        // Versions other than v2007 and v2010 shrink or shift the pane itself by a
                        // pixel. Only the Right case also touches the host window.
                        case OBDELIXWindowLayout.Left:
                            ScreenPos.x = ScreenPos.x + 1;
                            ScreenPos.y = ScreenPos.y + 1;
                            ScreenPos.cy = ScreenPos.cy - 1;
                            break;
                        case OBDELIXWindowLayout.Right:
                            ScreenPos.x = ScreenPos.x - 1;
                            AppWindow.ScreenPos.cx = AppWindow.ScreenPos.cx - 1;
                            ScreenPos.y = ScreenPos.y + 1;
                            ScreenPos.cy = ScreenPos.cy - 1;
                            break;
                        case OBDELIXWindowLayout.Top:
                            ScreenPos.x = ScreenPos.x + 1;
                            ScreenPos.cx = ScreenPos.cx - 1;
                            ScreenPos.y = ScreenPos.y + 1;
                            break;
                        case OBDELIXWindowLayout.Bottom:
                            ScreenPos.x = ScreenPos.x + 1;
                            ScreenPos.cx = ScreenPos.cx - 1;
                            break;
                    }
                }
            }
        }

 

        internal override bool ObdelixLockWindowUpdate(IntPtr HwndLock)
        {
            // For v2010 and later, success is reported without locking any window.
            if(AppVersion >= OBDELIXHostVersion.v2010)
            {
                return true;
            }
            return WindowsAPI.APILockWindowUpdate(HwndLock);
        }

        internal override void DrawSplitter(Graphics dc, Rectangle rect)
        {
            // v2007 and v2010 paint the splitter area with the themed background. Every other
            // version uses the base splitter drawing.
            switch(AppVersion)
            {
                case OBDELIXHostVersion.v2007:
                case OBDELIXHostVersion.v2010:
                    DrawBackGround(dc, rect, DrawMode.drwThemed);
                    break;
                default:
                    base.DrawSplitter(dc, rect);
                    break;
            }
        }

        internal override void DrawPaneFrame(System.Drawing.Graphics dc, System.Drawing.Rectangle rect, int width, DrawMode mode)
        {
            // When NewDesign is set, the base frame drawing is used in full, and the width check
            // below is skipped.
            if (NewDesign)
            {
                base.DrawPaneFrame(dc, rect, width, mode);
                return;
            }
            // A width of zero or less draws no frame.
            if (width > 0)
            {
                // The frame rectangle is made one pixel narrower than rect. Its height is kept.
                Rectangle rect2 = new Rectangle(rect.Left, rect.Top, rect.Width - 1, rect.Height);
                if (mode == DrawMode.drwSimple)
                {
                    DrawFrame3D(dc, rect2, width, Border3DStyle.RaisedInner, Border3DSide.Left | Border3DSide.Top | Border3DSide.Right | Border3DSide.Bottom);         
                }else if (AppVersion != OBDELIXHostVersion.v2003)
			    {
 					DrawFrame(dc, rect2, width, this.fWndColor.Border);
 				}
            }
        }

        internal override void Initialize(int AAppVersion, int ItemType, IntPtr AHostHandle)
        {
            base.Initialize(AAppVersion, ItemType, AHostHandle);

            // The new design requires v2007 or later. If a control is present, it also requires
            // the Office2007Plus visual style. With a null ObdelixControl, the version test alone
            // decides.
            fNewDesign = AppVersion >= OBDELIXHostVersion.v2007;
            if (fNewDesign && ObdelixControl != null)
            {
                fNewDesign = ObdelixControl.GetVisualStyle() == ObdelixVisualStyle.Office2007Plus;
            }

            // v2003 and later get the XP preset, and older hosts get the simple preset.
            // InitSkinColors is called only after both Preset and fNewDesign are set.
            Preset = AppVersion >= OBDELIXHostVersion.v2003 ? ObdelixTaskPanePreset.taskPanePresetXP : ObdelixTaskPanePreset.taskPanePresetSimple;
            InitSkinColors();
        }

    }
}
