/*
 * Shows a transparent overlay over a host window with drop-target buttons for docking a pane, and
 * previews where the pane would land. The container asks its form by window message for the drop
 * items. When msgSetDragItems later brings a list pointer, InitializeItems reads the header and
 * packed array and builds one control per item through AddItem. On mouse moves, MousePassing
 * hit-tests the control tree; a control entering the focused state calls back into DoMouseFocused,
 * which asks the form for layout sizes and places the preview panel. DoMouseSelect posts the
 * chosen item and layout back to the form, and BeginUpdate/EndUpdate calls must be paired so
 * repaints are batched.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;

namespace FenveRa.Extensions
{

    /// <summary>
    /// Overlay form that owns the drop-button tree and the preview panel, and relays every size and
    /// position question to the form or application windows by message.
    /// </summary>
    internal class ObdelixRegionDragContainer : ObdelixRegionShadowForm
	{
		// The x/y, width, height properties of the panel
		private Rectangle dragRect		= new Rectangle(); 
		/// <summary>
		/// Preview panel, placed in screen coordinates by DoMouseFocused and hidden by
		/// DoMouseHover.
		/// </summary>
		private ObdelixRegionDragPanel dragPanel;
		/// <summary>
		/// Root of the control tree; it has no rectangle of its own, and its Controls list gets one
		/// entry per accepted drop item, so painting and hit-testing start here.
		/// </summary>
		private ObdelixDragCustomControl dragControls;	
		private ObdelixContainerPane ContainerPane;
		/// <summary>
		/// Window whose rectangle the overlay copies at construction; its top-left corner also
		/// turns host-relative preview rectangles into screen coordinates.
		/// </summary>
		private IntPtr hostHandle		= IntPtr.Zero;
		/// <summary>
		/// Target of all messages to the form; while it is zero, InitializeItems(IntPtr.Zero) sends
		/// nothing and no items are ever requested.
		/// </summary>
		private IntPtr formHandle		= IntPtr.Zero;
		private Cursor oldCursor;
		/// <summary>
		/// Nesting depth of BeginUpdate/EndUpdate; the deferred repaint happens only when it falls
		/// back to zero.
		/// </summary>
		private int updateCount			= 0;
		/// <summary>
		/// Set only from the item list header's Allowed flag; while false, MousePassing does
		/// nothing.
		/// </summary>
		private bool enableDragAndDrop;
		/// <summary>
		/// When false, reading-pane items are treated like generic items in both AddItem and
		/// DoMouseFocused.
		/// </summary>
		private bool OSCConnected		= false;
		private OBDELIXHostVersion hostVersion;

		/// <summary>
		/// Snapshot taken at construction; currentItemsCount and currentAppHandle decide whether
		/// OffsetExcludeItem widens a preview.
		/// </summary>
		internal IntPtr currentPaneHandle	= IntPtr.Zero;
		internal IntPtr currentAppHandle	= IntPtr.Zero;
		internal OBDELIXWindowLayout currentLayout = OBDELIXWindowLayout.Left;
		internal WindowsAPI.WINDOWPOS currentScreenPos = new WindowsAPI.WINDOWPOS();
		internal int currentItemsCount = 0;

		private System.Drawing.Bitmap buttonsBitmap = null;
		/// <summary>
		/// Loads the embedded button sprite on first use and caches it, so later calls return the
		/// same bitmap; the resource name is Utils.GetResourcePath() plus the file name.
		/// </summary>
		internal System.Drawing.Bitmap ButtonsBitmap
		{
			get
			{
				if (buttonsBitmap != null)
					return buttonsBitmap;
			Assembly myAssembly = Assembly.GetExecutingAssembly();
				Stream myStream = myAssembly.GetManifestResourceStream(Utils.GetResourcePath() + ".OBDELIXDragButtons.png");
			buttonsBitmap = new Bitmap(myStream);
			return buttonsBitmap;
			}
		}

		internal IntPtr HostHandle
		{
			get { return hostHandle; }
		}

		/// <summary>
		/// Source rectangles inside the sprite: side arrows are 32x29, top and bottom arrows 29x32,
		/// and the client button 88x88; any other layout gets an empty rectangle.
		/// </summary>
		internal Rectangle GetResourceBitmapRect(OBDELIXWindowLayout layout)
		{
			switch(layout)
			{
				case OBDELIXWindowLayout.Left	:	
					return new Rectangle(100, 0, 32, 29);

				case OBDELIXWindowLayout.Right	:  
					return new Rectangle(140, 0, 32, 29);
				
				case OBDELIXWindowLayout.Top	:     
					return new Rectangle(100, 50, 29, 32);
				
				case OBDELIXWindowLayout.Bottom	:      
					return new Rectangle(140, 50, 29, 32);
				
				case OBDELIXWindowLayout.Client :		
					return new Rectangle(0, 0, 88, 88);
			}
			return new Rectangle();
		}

		private ObdelixDragCustomControl fSelectedControl = null;
		/// <summary>
		/// Changing the selection first puts the previous control back to isUp, which through its
		/// State setter marks the canvas changed; assigning the current value again does nothing.
		/// </summary>
		internal ObdelixDragCustomControl SelectedControl
		{
			get { return fSelectedControl; }
			set
			{
				if (fSelectedControl != value)
				{
					if (fSelectedControl != null)
						fSelectedControl.State = ObdelixTaskPaneButtonState.isUp;
					fSelectedControl = value;
				}
			}
		}

		/// <summary>
		/// Set by CanvasChanged whenever a control's state changes; EndUpdate repaints only while
		/// it is true.
		/// </summary>
		private bool fCanvasChanged	= false;

		/// <summary>
		/// Takes layout, handles and item count from the owning pane, sizes the overlay to the host
		/// window, computes dragRect, then requests the drop items.
		/// </summary>
		internal ObdelixRegionDragContainer(ObdelixContainerPane AOwner, IntPtr AFormHandle)
		{
			ContainerPane = AOwner;
			formHandle = AFormHandle;
			enableDragAndDrop = false;
			dragControls = new ObdelixDragCustomControl();

			oldCursor = ContainerPane.Cursor;

			if ((ContainerPane != null) &&
				(ContainerPane.ObdelixControl != null))
			{
				hostVersion			= ContainerPane.AppVersion;
				hostHandle			= ContainerPane.ObdelixControl.HostHandle;
				currentLayout		= ContainerPane.ObdelixControl.ObdelixLayout;
				OSCConnected		= ContainerPane.ObdelixControl.OSCConnected;
				currentScreenPos	= ContainerPane.ScreenPos;
				currentPaneHandle	= ContainerPane.ObdelixHandle;

				if (ContainerPane.ObdelixControl.AppWindow != null)
					currentAppHandle = ContainerPane.ObdelixControl.AppWindow.Handle;

				if (ContainerPane.ContainerForm != null)
					currentItemsCount = ContainerPane.ContainerForm.Count;
				
				// Moves and sizes the overlay to cover the host window exactly, keeping its
				// z-order and not activating it.
				if (hostHandle != IntPtr.Zero)
				{
					{
						WindowsAPI.RECT hostRect;
						WindowsAPI.GetWindowRect(hostHandle, out hostRect);
						WindowsAPI.SetWindowPosAndRestoreStyle(this.ObdelixHandle, IntPtr.Zero, hostRect.Left, hostRect.Top, 
							                                   hostRect.Right -hostRect.Left, hostRect.Bottom -hostRect.Top, WindowsAPI.SWP_NOZORDER | WindowsAPI.SWP_NOACTIVATE);
					}

					if ((ContainerPane != null) &&
						(ContainerPane.ObdelixControl != null))
					{
						WindowsAPI.RECT rmainRect;
						WindowsAPI.GetWindowRect(ContainerPane.ObdelixControl.AppWindow.Parent, out rmainRect);
						
						WindowsAPI.WINDOWPOS screenpos	= ContainerPane.ObdelixControl.ScreenPos;
						// A minimized pane grows by the header height toward its layout side: for
						// Left with HeaderHeight 20, x 100 and cx 200 become x 80 and cx 220;
						// Right and Bottom grow only in size; a pane that is not minimized always
						// grows upward.
						if (ContainerPane.IsMinimizedState())
						{
							switch(ContainerPane.ObdelixControl.ObdelixLayout)
							{
								case OBDELIXWindowLayout.Top	:   
								case OBDELIXWindowLayout.Client :	
									screenpos.y	-= ContainerPane.HeaderHeight;
									screenpos.cy+= ContainerPane.HeaderHeight;
									break;
								
								case OBDELIXWindowLayout.Left	:   
									screenpos.x	-= ContainerPane.HeaderHeight;
									screenpos.cx+= ContainerPane.HeaderHeight;
									break;

								case OBDELIXWindowLayout.Right	:   
									screenpos.cx+= ContainerPane.HeaderHeight;
									break;

								case OBDELIXWindowLayout.Bottom	:      
									screenpos.cy+= ContainerPane.HeaderHeight;
									break;
							}
						}
						else
						{
							screenpos.y	-= ContainerPane.HeaderHeight;
							screenpos.cy+= ContainerPane.HeaderHeight;
						}

						// Screen rectangle: the main window's origin plus the pane's offset and
						// the grown size.
						dragRect = new Rectangle(rmainRect.Left + screenpos.x, 
													  rmainRect.Top + screenpos.y, 
													  screenpos.cx, 
													  screenpos.cy);

					}

				}
			}
			dragPanel = new ObdelixRegionDragPanel( this);

			// The sprite's top-left pixel becomes the background, and the same color is the
			// transparency key, so only the drawn buttons show; Magenta is the fallback.
			if (ButtonsBitmap != null)
				this.BackColor = ButtonsBitmap.GetPixel(0, 0);
			else
				this.BackColor = System.Drawing.Color.Magenta;

			this.TransparencyKey = this.BackColor;

			// Asks the form for the item list; enableDragAndDrop changes only when a list pointer
			// reaches InitializeItems, so the overlay is shown here only if that happened during
			// this call.
			InitializeItems(IntPtr.Zero);

			if (enableDragAndDrop)
				this.Visible = true;
		}

		/// <summary>
		/// Hides and disposes the preview panel, disposes the control tree, and restores the cursor
		/// the pane had at construction before base disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (this.dragPanel != null)
			{
				dragPanel.Hide();
				dragPanel.Dispose();
				dragPanel = null;
			}
			if (this.dragControls != null)
			{
				dragControls.Dispose();
				dragControls = null;
			}

			this.ContainerPane.Cursor = this.oldCursor; 

			base.Dispose(disposing);
		}

		/// <summary>
		/// Draws the control tree over the base painting with high-quality smoothing; after
		/// Dispose, dragControls is null and only the base paints.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			if (dragControls != null)
			{
				e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
				dragControls.Paint(e.Graphics);
			}
		}

		internal void CanvasChanged()
		{
		 	this.fCanvasChanged = true;
		}

		private Cursor containerCursor;
		/// <summary>
		/// The pane's cursor is assigned only when the value differs, so repeated mouse moves with
		/// the same result do not reset it.
		/// </summary>
		internal Cursor ContainerCursor
		{
			get	{ return containerCursor;}
			set
			{
				if (value != this.containerCursor)
				{
					containerCursor = value;
					if (ContainerPane != null)
						ContainerPane.Cursor = containerCursor;
				}
			}
		}

		/// <summary>
		/// Copies the layout's sprite region grown by one pixel on each side: Left (100,0,32,29)
		/// becomes (99,-1,34,31) and is drawn 34x31 at (X,Y), with BackColor pixels keyed out as
		/// transparent.
		/// </summary>
		internal void DrawResourceImage(Graphics ACanvas, int X, int Y, OBDELIXWindowLayout layout)
		{
			if ((ACanvas != null) &&
				(ButtonsBitmap != null))
			{
				ImageAttributes attributes = new ImageAttributes();
				attributes.SetColorKey(this.BackColor, this.BackColor);
				Rectangle srcRect = GetResourceBitmapRect(layout);
				srcRect.Inflate(1, 1);
				ACanvas.DrawImage(ButtonsBitmap, 
					              new Rectangle(X, Y, srcRect.Width, srcRect.Height), 
					              srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height, 
					              GraphicsUnit.Pixel, attributes);
				attributes.Dispose();
			}
		}

		/// <summary>
		/// With IntPtr.Zero it only asks the form for the list; with a pointer it reads the list
		/// and adds the items.
		/// </summary>
		internal void InitializeItems(IntPtr ListItems)
		{
			if (ListItems == IntPtr.Zero)
			{
				if (this.formHandle != IntPtr.Zero)
					WindowsAPI.SendMessage(this.formHandle, (int)SubclassMessages.msgSetDragItems, this.ObdelixHandle, IntPtr.Zero);
			}
			else
			{      
				ObdelixDragItemListHeader itemListHeader	= new ObdelixDragItemListHeader();
				// The header is read from memory the sender owns, so it must be valid for the
				// duration of this call.
				itemListHeader							= (ObdelixDragItemListHeader)Marshal.PtrToStructure(ListItems, typeof(ObdelixDragItemListHeader));
				
				enableDragAndDrop						= itemListHeader.Allowed;
				if (enableDragAndDrop)
				{
					// Items are a packed array after the header's pointer. Item i is at ListItems
					// + i * SizeOf(ObdelixDragItemParams), and the math is done in 64 bits so the
					// offset does not overflow.
					Int64 sz	= Marshal.SizeOf(typeof(ObdelixDragItemParams));
					Int64 pt	= (Int64)itemListHeader.ListItems;
                    
					// A zero or negative Count adds nothing.
					for (Int64 i = 0; i < itemListHeader.Count; i++)
					{
						IntPtr p				= (IntPtr)(pt + (i * sz));
						ObdelixDragItemParams param	= new ObdelixDragItemParams();
						param					= (ObdelixDragItemParams)Marshal.PtrToStructure(p, typeof(ObdelixDragItemParams));
						// AddItem's result is ignored; an item whose type and layout match no case
						// adds no control.
						this.AddItem( param.DragLayout, param.ItemType, param.ItemHandle);
					}
				}
			}
		}

		/// <summary>
		/// Chooses the control class from the item type: task panes get side controls only; reading
		/// panes, when OSC is connected, get side controls or a Client-layout total control for
		/// All; other types get generic side or total controls. Returns the ArrayList index, or -1
		/// when no case matched or the tree has been disposed.
		/// </summary>
		internal int AddItem(DragWindowLayouts dragWindowLayouts, ObdelixItemType AItemType, IntPtr AWindowHandle)
		{
			int result		= -1;
			if (dragControls != null)
			{
				if (AItemType == ObdelixItemType.OfficeTaskPane)
				{
					switch (dragWindowLayouts)
					{
						case DragWindowLayouts.Left: 
							result	= this.dragControls.Controls.Add(new ObdelixDragControlCTP(null, 
																									 this, 
																									 AItemType, 
																									 OBDELIXWindowLayout.Left, 
																									 AWindowHandle));		
							break;
						
						case DragWindowLayouts.Right: 
							result	= this.dragControls.Controls.Add(new ObdelixDragControlCTP(null, 
																									 this, 
																									 AItemType, 
																									 OBDELIXWindowLayout.Right, 
																									 AWindowHandle));		
							break;
						
						case DragWindowLayouts.Top: 
							result	= this.dragControls.Controls.Add(new ObdelixDragControlCTP(null, 
																									 this, 
																									 AItemType, 
																									 OBDELIXWindowLayout.Top, 
																									 AWindowHandle));		
							break;
						
						case DragWindowLayouts.Bottom: 
							result	= this.dragControls.Controls.Add(new ObdelixDragControlCTP(null, 
																									 this, 
																									 AItemType, 
																									 OBDELIXWindowLayout.Bottom, 
																									 AWindowHandle));		
							break;
					}
				}
				else if ((AItemType == ObdelixItemType.OlReadingPane) && 
						 (this.OSCConnected))
				{
					switch (dragWindowLayouts)
					{
						case DragWindowLayouts.Left: 
							result	= this.dragControls.Controls.Add(new ObdelixDragControlRP(null, 
																								this, 
																								AItemType, 
																								OBDELIXWindowLayout.Left, 
																								AWindowHandle));		
							break;
						
						case DragWindowLayouts.Right: 
							result	= this.dragControls.Controls.Add(new ObdelixDragControlRP(null, 
																								this, 
																								AItemType, 
																								OBDELIXWindowLayout.Right, 
																								AWindowHandle));		
							break;
						
						case DragWindowLayouts.Top: 
							result	= this.dragControls.Controls.Add(new ObdelixDragControlRP(null, 
																								this, 
																								AItemType, 
																								OBDELIXWindowLayout.Top, 
																								AWindowHandle));		
							break;
						
						case DragWindowLayouts.Bottom: 
							result	= this.dragControls.Controls.Add(new ObdelixDragControlRP(null, 
																								this, 
																								AItemType, 
																								OBDELIXWindowLayout.Bottom, 
																								AWindowHandle));		
							break;

						case DragWindowLayouts.All: 
							result	= this.dragControls.Controls.Add(new ObdelixDragControlTotalRP(null, 
																								this, 
																								AItemType, 
																								OBDELIXWindowLayout.Client, 
																								AWindowHandle));		
							break;
					}
				}
				else
				{
					switch (dragWindowLayouts)
					{
						case DragWindowLayouts.Left: 
							result	= this.dragControls.Controls.Add(new ObdelixDragControl(null, 
																								this, 
																								AItemType, 
																								OBDELIXWindowLayout.Left, 
																								AWindowHandle));		
							break;
						
						case DragWindowLayouts.Right: 
							result	= this.dragControls.Controls.Add(new ObdelixDragControl(null, 
																								this, 
																								AItemType, 
																								OBDELIXWindowLayout.Right, 
																								AWindowHandle));		
							break;
						
						case DragWindowLayouts.Top: 
							result	= this.dragControls.Controls.Add(new ObdelixDragControl(null, 
																								this, 
																								AItemType, 
																								OBDELIXWindowLayout.Top, 
																								AWindowHandle));		
							break;
						
						case DragWindowLayouts.Bottom: 
							result	= this.dragControls.Controls.Add(new ObdelixDragControl(null, 
																								this, 
																								AItemType, 
																								OBDELIXWindowLayout.Bottom, 
																								AWindowHandle));		
							break;

						case DragWindowLayouts.All: 
							result	= this.dragControls.Controls.Add(new ObdelixDragControlTotal(null, 
																								this, 
																								AItemType, 
																								AWindowHandle));		
							break;
					}
				}
			}
			return result;
		}

        /// <summary>
        /// Converts the screen cursor position into overlay-relative coordinates; with the cursor
        /// at (500,300) and the overlay at (400,200) it returns (100,100), the same frame
        /// GetLayoutRect uses for control bounds.
        /// </summary>
        internal Point GetMouseCursorPos()
        {
            WindowsAPI.POINT p;
            WindowsAPI.GetCursorPos(out p);
            WindowsAPI.RECT rect;
            WindowsAPI.GetWindowRect(this.ObdelixHandle, out rect);
            p.X -= rect.Left;
            p.Y -= rect.Top;
            return new Point(p.X, p.Y);
        }

        /// <summary>
        /// Only the outermost call clears the changed flag, so changes made inside nested updates
        /// are still repainted.
        /// </summary>
        internal void BeginUpdate()
		{
			if (this.updateCount <= 0)
			{
				this.fCanvasChanged = false;
			}

			this.updateCount++;
		}

		/// <summary>
		/// Clamps the count at zero so an unmatched call cannot make it negative, then paints
		/// directly on a new Graphics instead of invalidating.
		/// </summary>
		internal void EndUpdate()
		{
			this.updateCount--;
			if (this.updateCount <= 0)
			{
				this.updateCount = 0;

				if (this.fCanvasChanged)
				{
					Graphics g = this.CreateGraphics();
					this.dragControls.Paint(g);
					g.Dispose();
					this.fCanvasChanged = false;
				}
			}
		}

		/// <summary>
		/// The form fills an unmanaged Size-sized buffer; (0,0) is returned unless it answers
		/// resOk, and the buffer is freed in finally even if marshaling throws.
		/// </summary>
		internal Size DefaultLayoutSize()
		{
			Size sz						= new Size(0, 0);
			IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(sz));
			   try 
			   {
					if ((int)WindowsAPI.SendMessage(this.formHandle, 
						                         (int)SubclassMessages.msgGetFormDefaultSize, 
						                         IntPtr.Zero, 
						                         p) == SubclassMessages.resOk)
					{
						sz						= (Size)Marshal.PtrToStructure(p, typeof(Size));
					}
			   }
			   finally
			   {
			      Marshal.FreeHGlobal(p);
			   }
			return sz;
		}

		/// <summary>
		/// The reply buffer receives a window handle; that window's rectangle is made relative to
		/// the host window. rect is left untouched when the application does not answer resOk.
		/// </summary>
		internal bool GetExistLayoutRect(IntPtr appHandle, int layout, ref Rectangle rect)
		{
			IntPtr p		= Marshal.AllocHGlobal(IntPtr.Size);
			bool result		= (int)SubclassMessages.msgExistsLayout.SendMessage(appHandle, (IntPtr)layout, p) == SubclassMessages.resOk;
			if (result)
			{
				IntPtr appWindow		= Marshal.ReadIntPtr(p);
				WindowsAPI.RECT  r;
				WindowsAPI.GetWindowRect(appWindow, out r);
				WindowsAPI.RECT  r1;
				WindowsAPI.GetWindowRect(this.hostHandle, out r1);
				WindowsAPI.OffsetRect(ref r, -r1.Left, -r1.Top);
				rect				= WindowsAPI.GetNetRect(r);                 
			}
			Marshal.FreeHGlobal(p);
			return result;
		}

		/// <summary>
		/// Hit-tests the tree inside one update so every state change repaints once. Focusing a
		/// control triggers DoMouseFocused through its State setter; with no control under the
		/// cursor, the cursor shows invalid and the preview is hidden.
		/// </summary>
		internal void MousePassing(Point mouseOffset)
		{
			ObdelixDragCustomControl hitControl;
			if (!this.enableDragAndDrop)
				return;

			this.BeginUpdate();
           
			hitControl					= dragControls.FindControl(this.GetMouseCursorPos());
			this.SelectedControl		= hitControl;
			if (hitControl != null)
			{
				hitControl.State		= ObdelixTaskPaneButtonState.isFocused;
				if (hitControl.State  != ObdelixTaskPaneButtonState.isFocused)
					this.DoMouseHover(mouseOffset, null);
			}
			else
			{
				this.ContainerCursor  = ObdelixCursors.DragInvalid;
				this.DoMouseHover(mouseOffset, null);
			}
			
			this.EndUpdate();
		}

		/// <summary>
		/// Fills layout parameters from the control, lets the form overwrite them, and falls back
		/// to the default form size when no size came back. An enabled item with a size, or any
		/// Client layout, gets a preview rectangle and a valid cursor; otherwise the control is
		/// marked disabled.
		/// </summary>
		internal void DoMouseFocused(object sender, EventArgs e)
		{
			if ((sender != null) && 
				(sender is ObdelixDragCustomControl))
			{
				ObdelixDragCustomControl control	= (ObdelixDragCustomControl)sender;
				Rectangle rect					= control.SubClassRect;
				int x							= 0;

				ObdelixDragLayoutParams parms		= new ObdelixDragLayoutParams();
				control.GetLayoutParams(ref parms);
              
				int res							= 0;
				IntPtr p						= IntPtr.Zero;
              
				p								= Marshal.AllocHGlobal(Marshal.SizeOf(parms));
				try
				{
					Marshal.StructureToPtr(parms, p, false);
					res							= (int)WindowsAPI.SendMessage(this.formHandle, 
						                                                   (int)SubclassMessages.msgGetDragLaoyoutParams, 
						                                                   IntPtr.Zero, 
						                                                   p);
					if (res == SubclassMessages.resOk)
					{
						parms				= (ObdelixDragLayoutParams)Marshal.PtrToStructure(p, typeof(ObdelixDragLayoutParams));
						if (parms.LayoutSize <= 0)
						{
							// Horizontal layouts take the width and vertical ones the height; with
							// a 300x200 default, a Left control gets LayoutSize 300.
							Size sz			= this.DefaultLayoutSize();
							switch (control.Layout)
							{
								case OBDELIXWindowLayout.Left:
								case OBDELIXWindowLayout.Right:
								case OBDELIXWindowLayout.DockLeft:
								case OBDELIXWindowLayout.DockRight:
									parms.LayoutSize = sz.Width;
									break;  
								case OBDELIXWindowLayout.Top:
								case OBDELIXWindowLayout.Bottom:
								case OBDELIXWindowLayout.DockTop:
								case OBDELIXWindowLayout.DockBottom:
									parms.LayoutSize	= sz.Height;
									break;
							}
						}
					}
				}
				finally
				{
				   Marshal.FreeHGlobal(p);
				}
              
				if ((res == SubclassMessages.resOk) && 
					(!parms.Disabled))
				{
					if ((parms.LayoutSize > 0) || 
						(parms.Layout == OBDELIXWindowLayout.Client))
					{
						this.ContainerCursor	= ObdelixCursors.DragValid;

						if (control.ItemType == ObdelixItemType.OfficeTaskPane)
						{
							// Task panes start from SubClassRect: Left keeps the left edge, and
							// Right anchors at the right edge, so X 0, Width 800 and size 250 give
							// X 550, Width 250. Top and Bottom take their horizontal extent from
							// WindowRect.
							switch(control.Layout)
							{
								case OBDELIXWindowLayout.Left:         
									rect.Width	= parms.LayoutSize;
									control.OffsetExcludeItem(ref rect);
									break;

								case OBDELIXWindowLayout.Right:   
									rect.X		= rect.Right - parms.LayoutSize;
									rect.Width	= parms.LayoutSize;
									control.OffsetExcludeItem(ref rect);
									break;
                
								case OBDELIXWindowLayout.Top:	
									rect.Height = parms.LayoutSize;
									rect.X      = rect.X + (control.WindowRect.Left - control.SubClassRect.Left);
									rect.Width  = control.WindowRect.Width;
									break;

								case OBDELIXWindowLayout.Bottom:    
									rect.Y		= rect.Bottom - parms.LayoutSize;
									rect.Height = parms.LayoutSize;
									rect.X      = rect.X + (control.WindowRect.Left - control.SubClassRect.Left);
									rect.Width  = control.WindowRect.Width;
									break;
              
							}
						}
						else if ((control.ItemType == ObdelixItemType.OlReadingPane) && (this.OSCConnected))
						{
							// Reading panes start from WindowRect and switch to an existing window
							// in that layout when the application reports one.
							rect = control.WindowRect;
							GetExistLayoutRect(control.AppHandle, (int)control.Layout, ref rect);

							switch(control.Layout)
							{
								case OBDELIXWindowLayout.Left:  
									// The preview is capped ten pixels short of the sub-class
									// width: a Width of 400 and a requested 500 give 390.
									x = control.SubClassRect.Width - 10;
									if (rect.Width <= 0)
									{
										// An existing-layout rect with no width falls back to the
										// full sub-class extent.
										rect.X		= control.SubClassRect.X;
										rect.Width	= control.SubClassRect.Width;
									}
									if (parms.LayoutSize < x)
									{
										rect.Width	= parms.LayoutSize;
									}
									else
									{
										rect.Width	= x;
									}
									control.OffsetExcludeItem(ref rect);
									break;

								case OBDELIXWindowLayout.Right:   
									x = control.SubClassRect.Width - 10;
									if (parms.LayoutSize < x)
									{
										rect.X		= rect.Right - parms.LayoutSize;
										rect.Width	= parms.LayoutSize; 
									}
									else
									{
										rect.X		= rect.Right - x;
										rect.Width	= x; 
									}
									control.OffsetExcludeItem(ref rect);
									break;
                
								case OBDELIXWindowLayout.Top:	
									x = control.SubClassRect.Height - 10;
									if (parms.LayoutSize < x)
									{
										rect.Height = parms.LayoutSize;
									}
									else
									{
										rect.Height = x;
									}
									if (rect.Width <= 0)
									{
										rect.X		= control.SubClassRect.X;
										rect.Width	= control.SubClassRect.Width;
									}
									control.OffsetExcludeItem(ref rect);
									break;

								case OBDELIXWindowLayout.Bottom:    
									x = control.SubClassRect.Height - 10;
									if (parms.LayoutSize < x)
									{
										rect.Y		= rect.Bottom - parms.LayoutSize;
										rect.Height = parms.LayoutSize;
									}
									else
									{
										rect.Y		= rect.Bottom - x;
										rect.Height = x;
									}
									if (rect.Width <= 0)
									{
										rect.X		= control.SubClassRect.X;
										rect.Width	= control.SubClassRect.Width;
									}
									control.OffsetExcludeItem(ref rect);
									break;
              
								case OBDELIXWindowLayout.Client:   
									rect = control.WindowRect;
									control.OffsetExcludeItem(ref rect);
									break;
              
							}
						}
						else
						{
							// Generic items cap the size against the current rectangle's own
							// extent minus ten, e.g. a height of 300 caps a Top preview at 290.
							switch(control.Layout)
							{
								case OBDELIXWindowLayout.Left:  
									x = rect.Width - 10;
									if (parms.LayoutSize < x)
									{
										rect.Width	= parms.LayoutSize;
									}
									else
									{
										rect.Width	= x;
									}
									break;

								case OBDELIXWindowLayout.Right:   
									x = rect.Width - 10;
									if (parms.LayoutSize < x)
									{
										rect.X		= rect.Right - parms.LayoutSize;
										rect.Width	= parms.LayoutSize; 
									}
									else
									{
										rect.X		= rect.Right - x;
										rect.Width	= x; 
									}
									break;
                
								case OBDELIXWindowLayout.Top:	
									x = rect.Height - 10;
									if (parms.LayoutSize < x)
									{
										rect.Height = parms.LayoutSize;
									}
									else
									{
										rect.Height = x;
									}
									rect.X      = rect.X + (control.WindowRect.Left - control.SubClassRect.Left);
									rect.Width  = control.WindowRect.Width;
									control.OffsetExcludeItem(ref rect);
									break;

								case OBDELIXWindowLayout.Bottom:    
									x = rect.Height - 10;
									if (parms.LayoutSize < x)
									{
										rect.Y		= rect.Bottom - parms.LayoutSize;
										rect.Height = parms.LayoutSize;
									}
									else
									{
										rect.Y		= rect.Bottom - x;
										rect.Height = x;
									}
									rect.X      = rect.X + (control.WindowRect.Left - control.SubClassRect.Left);
									rect.Width  = control.WindowRect.Width;
									control.OffsetExcludeItem(ref rect);
									break;
              
								case OBDELIXWindowLayout.Client:   
									rect = control.WindowRect;
									control.OffsetExcludeItem(ref rect);
									break;
              
							}
						}

						// rect is relative to the host window, so adding the host's screen origin
						// gives the screen position the panel expects; return skips the disable
						// path below.
						WindowsAPI.RECT r;
						WindowsAPI.GetWindowRect(this.hostHandle, out r);
						this.dragPanel.SetPosition(r.Left + rect.Left, r.Top + rect.Top, rect.Width, rect.Height);
						if (!this.dragPanel.Visible)
							this.dragPanel.Visible = true;
						return;
					}
				}
				// Reached when the form did not answer resOk, the item is disabled, or a
				// non-Client layout still has no size.
				control.State			= ObdelixTaskPaneButtonState.isDisabled;
				this.ContainerCursor	= ObdelixCursors.DragInvalid;
			}
		}

		/// <summary>
		/// Sender and arguments are ignored; the preview is only hidden if it is showing.
		/// </summary>
		internal void DoMouseHover(object sender, EventArgs e)
		{
			if (this.dragPanel.Visible)
				this.dragPanel.Visible = false;
		}

		/// <summary>
		/// Acts only when a selected control is focused. The layout value goes in the low byte, or
		/// is shifted left 8 bits for task panes, so layout value 1 becomes 256; the item type goes
		/// in wParam, and the message is posted, not sent.
		/// </summary>
		internal void DoMouseSelect(object sender, EventArgs e)
		{
			if ((this.SelectedControl != null) &&
				(this.SelectedControl.State == ObdelixTaskPaneButtonState.isFocused))
			{
				int flags = (int)this.SelectedControl.Layout;
				if (this.SelectedControl.ItemType == ObdelixItemType.OfficeTaskPane)
					flags  = flags << 8;
              
				WindowsAPI.PostMessage(this.formHandle, 
					                    (int)SubclassMessages.msgSetDragForm, 
					                    (IntPtr)this.SelectedControl.ItemType, 
					                    (IntPtr)flags);
			}
		}		

		/// <summary>
		/// msgSetDragItems with a list pointer fills the items and replies resOk; without one it
		/// replies zero. Other messages go to the base form.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			switch(m.Msg)
			{
				case int msg when msg == SubclassMessages.msgSetDragItems:
					if (m.LParam != IntPtr.Zero)
					{
						this.InitializeItems(m.LParam);
						m.Result = (IntPtr)SubclassMessages.resOk;
					}
					else
						m.Result = IntPtr.Zero;
					break;
                    
				default:
					base.WndProc(ref m);
					break;
			}
		}
	}

	/// <summary>
	/// Node of the drop-button tree: the root holds only children, while leaf controls built with
	/// an owner measure their rectangles through GetLayoutRect and hit-test with bounds.
	/// </summary>
	internal class ObdelixDragCustomControl
	{
		public const int edgeOffset = 20;
		public const int edgeOffsetClient = 4;
		// The x/y, width, height properties of the control
		protected Rectangle bounds			= new Rectangle();
		/// <summary>
		/// Both rectangles are relative to the overlay: subClassRect from layout index 0,
		/// windowRect from index 16.
		/// </summary>
		protected Rectangle subClassRect	= new Rectangle();
		protected Rectangle windowRect		= new Rectangle();

		protected ObdelixDragCustomControl parent;
		protected ObdelixRegionDragContainer    owner;
		internal ArrayList Controls;
        
		protected ObdelixItemType itemType		= ObdelixItemType.OfficeTaskPane;
		protected OBDELIXWindowLayout layout	= OBDELIXWindowLayout.Left;
		protected IntPtr appHandle			= IntPtr.Zero;
        
		internal Rectangle SubClassRect
		{
			get	{ return subClassRect;}
		}
        
		internal Rectangle WindowRect
		{
			get	{ return windowRect;}
		}

		internal ObdelixItemType ItemType
		{
			get	{ return itemType;}
		}

		internal OBDELIXWindowLayout Layout
		{
			get	{ return layout;}
		}

		internal IntPtr AppHandle
		{
			get	{ return appHandle;}
		}

		/// <summary>
		/// Root constructor: no owner, handle or rectangles, only an empty child list.
		/// </summary>
		public ObdelixDragCustomControl()
		{
			if (this.Controls == null)
				this.Controls = new ArrayList();
		}

		/// <summary>
		/// owner and appHandle are stored before GetLayoutRect runs because it uses both; SetBounds
		/// runs last so overrides can build bounds from the two rectangles.
		/// </summary>
		public ObdelixDragCustomControl( ObdelixDragCustomControl AParent, 
			                              ObdelixRegionDragContainer AOwner, 
			                              ObdelixItemType       AItemType,
			                              OBDELIXWindowLayout   ALayout,
			                              IntPtr            AHandle)
		{
			parent						= AParent;
			owner						= AOwner;
			itemType					= AItemType;
			appHandle					= AHandle;
			layout						= ALayout;
			Controls					= new ArrayList();
			windowRect					= GetLayoutRect(16);
			subClassRect				= GetLayoutRect(0);
			SetBounds();
		}

		/// <summary>
		/// Disposes children recursively, then clears and drops the list.
		/// </summary>
		public void Dispose()
		{
			if (this.Controls != null)
			{
				if (Controls.Count > 0)
				{
					foreach (ObdelixDragCustomControl control in Controls)
					{
						if (control != null)
							control.Dispose();
					}
				}
				Controls.Clear();
				Controls = null;
			}
		}

		private ObdelixTaskPaneButtonState fState = ObdelixTaskPaneButtonState.isUp; 
		/// <summary>
		/// A real change notifies the owner so the next EndUpdate repaints; entering isFocused
		/// calls DoMouseFocused, which may set the state again to isDisabled.
		/// </summary>
		internal ObdelixTaskPaneButtonState State
		{
			get { return fState; }

			set
			{
				if (fState != value)
				{
					fState = value;
					owner.CanvasChanged();

					if (fState == ObdelixTaskPaneButtonState.isFocused)
						owner.DoMouseFocused(this, null);
				}
			}
		}

		/// <summary>
		/// The base leaves bounds empty, so a base leaf never matches in FindControl.
		/// </summary>
		protected virtual void SetBounds()
		{}
       
		/// <summary>
		/// Defaults to disabled with no size; only the form's reply in DoMouseFocused can enable
		/// the item.
		/// </summary>
		internal virtual void GetLayoutParams(ref ObdelixDragLayoutParams param)
		{
			param.Disabled		= true;
			param.ItemType		= itemType;
			param.Layout		= layout;
			param.LayoutSize	= 0;
			param.AppHandle		= appHandle;
		}
        
		/// <summary>
		/// Asks the application window for its position at LayoutIndex. A resOk reply is a
		/// WINDOWPOS turned into a RECT and shifted by the parent's client origin; otherwise the
		/// window's own screen rectangle is used. Either way it is made overlay-relative: x 10, y
		/// 20, cx 300, cy 400 with parent client at (100,50) and overlay at (90,40) gives left 20,
		/// top 30, right 320, bottom 430.
		/// </summary>
		protected virtual Rectangle GetLayoutRect(int LayoutIndex)
		{
		    WindowsAPI.RECT rmainRect;
            WindowsAPI.GetWindowRect(this.owner.ObdelixHandle, out rmainRect);

			WindowsAPI.RECT Result = new WindowsAPI.RECT();

		    WindowsAPI.WINDOWPOS layoutStruct = new WindowsAPI.WINDOWPOS();

		    IntPtr p = ObdelixMarshal.NewPtr(layoutStruct);
			if ((int)WindowsAPI.SendMessage(appHandle, (int)SubclassMessages.msgGetAppWindowPos, (IntPtr)LayoutIndex, p) == SubclassMessages.resOk)
			{
				layoutStruct		= (WindowsAPI.WINDOWPOS)Marshal.PtrToStructure(p, typeof(WindowsAPI.WINDOWPOS));
			    Result.Left			= layoutStruct.x;
				Result.Top			= layoutStruct.y;
			    Result.Right		= layoutStruct.x + layoutStruct.cx;
			    Result.Bottom		= layoutStruct.y + layoutStruct.cy;

				IntPtr parentWindow	= WindowsAPI.GetParent(appHandle);
				if (parentWindow != IntPtr.Zero)
				{
					//Application Client Window 
					WindowsAPI.WINDOWINFO parentInfo = new WindowsAPI.WINDOWINFO();
					WindowsAPI.GetWindowInfo(parentWindow, out parentInfo);
					WindowsAPI.OffsetRect(ref Result, 
										parentInfo.rcClient.Left, parentInfo.rcClient.Top);
                }
			}
			else
			{
				WindowsAPI.GetWindowRect(appHandle, out Result);
			}
            
			WindowsAPI.OffsetRect(ref Result, -rmainRect.Left, -rmainRect.Top);
			return WindowsAPI.GetNetRect(Result);
		}

		/// <summary>
		/// Paints children recursively; the base node draws nothing itself.
		/// </summary>
		internal virtual void Paint(Graphics ACanvas)
		{
            if (Controls.Count > 0)
            {
                foreach(ObdelixDragCustomControl control in Controls)
                {
                    if (control != null)
                        control.Paint(ACanvas);
                }
            }
        }
        
		/// <summary>
		/// Applies only when there are fewer than two items and this control belongs to the pane's
		/// own application window. It stretches the rectangle to the sub-class edge on the pane's
		/// current side: for Left, X 50 and Width 100 with sub-class left 0 become X 0 and Width
		/// 150. Top and Bottom apply only to Client controls.
		/// </summary>
		internal virtual void OffsetExcludeItem(ref Rectangle ARect)
		{
			if ((this.owner.currentItemsCount < 2) &&
				(this.appHandle == this.owner.currentAppHandle))
			{
				switch(owner.currentLayout)
				{
					case OBDELIXWindowLayout.Left   :   
						ARect.Width	    += ARect.Left - subClassRect.Left;
						ARect.X         = subClassRect.Left; 
						break;
					case OBDELIXWindowLayout.Right  :   
						ARect.Width	   += subClassRect.Right - ARect.Right; 
						break;
					case OBDELIXWindowLayout.Top    :   
						if (Layout == OBDELIXWindowLayout.Client)
						{
							ARect.Height	+= ARect.Top - subClassRect.Top;
							ARect.Y         = subClassRect.Top; 
						}
						break;
					case OBDELIXWindowLayout.Bottom :   
						if (Layout == OBDELIXWindowLayout.Client)
							ARect.Height	 = subClassRect.Bottom - ARect.Top; 
						break;
				}
			}
		}
      
		/// <summary>
		/// Depth-first search in list order, and the first match wins; a node with children never
		/// matches itself, and a leaf matches when its bounds contain the overlay-relative point.
		/// </summary>
		internal virtual ObdelixDragCustomControl FindControl(Point ACursorPos)
		{
			ObdelixDragCustomControl result;
			result = null;
			if (this.Controls.Count > 0)
			{
				foreach (ObdelixDragCustomControl control in this.Controls)
				{
					result = control.FindControl(ACursorPos);
					if (result != null)
						break;
				}
			}
			else if (this.bounds.Contains(ACursorPos))
				result = this;

			return result;
		}
	}
}
