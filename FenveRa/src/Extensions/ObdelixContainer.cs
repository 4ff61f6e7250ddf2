/*
 * Keeps the list of hosted forms for one OBDELIXForm owner, plus the menu and layered-window
 * helpers drawn around it. ObdelixContainer stores one ObdelixContainerForm per form, matched by
 * FormHandle, and fills it from marshalled parameter arrays. It caches a picture (Glyph) and a
 * caption per entry by sending messages to each form's window, and it answers yes/no questions by
 * polling the forms with msgObdelixCommand. ObdelixContextMenu builds one owner-drawn
 * ObdelixMenuItem per entry in list order, so a menu index equals a container index.
 * OBDELIXLayeredForm paints into an off-screen bitmap and pushes it to the screen as a layered
 * window, and ObdelixSplitterFrame is a half-transparent variant drawn by the pane.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;

namespace FenveRa.Extensions
{
    /// <summary>
    /// Untyped ArrayList: every element is cast to ObdelixContainerForm, so adding anything else
    /// makes the loops below throw InvalidCastException.
    /// </summary>
    internal class ObdelixContainer : ArrayList
    {
        internal OBDELIXForm Owner;

        public ObdelixContainer(OBDELIXForm AOwner)
        {
            Owner = AOwner;
        }

        /// <summary>
        /// Always returns true and has no other effect; callers pair it with EndRequired to bracket
        /// list changes.
        /// </summary>
        internal Boolean BeginRequired()
        {
            return true;
        }

        internal void EndRequired()
        {
        }

        /// <summary>
        /// Returns null for a zero handle without asking the form; otherwise PictureHelper fills
        /// the image through the ref argument.
        /// </summary>
        internal Image GetPictureFromHandle(IntPtr AHandle)
        {
            Image picture = null;
            if (AHandle != IntPtr.Zero)
            {
                PictureHelper.GetPictureFromObdelixForm(AHandle, ref picture);
            }
            return picture;
        }

        /// <summary>
        /// Asks the form window for its caption. An unmanaged buffer the size of ObdelixCaption is
        /// allocated and its address goes out as lParam of msgGetCaption. The window must fill it
        /// before SendMessage returns, because the struct is read back and the buffer freed right
        /// after.
        /// </summary>
        internal String GetCaptionFromHandle(IntPtr AHandle)
        {
            ObdelixCaption caption = new ObdelixCaption();

            int size = Marshal.SizeOf(caption);

            IntPtr ptr = Marshal.AllocHGlobal(size);

            SubclassMessages.msgGetCaption.SendMessage(AHandle, IntPtr.Zero, ptr);

            caption = (ObdelixCaption)Marshal.PtrToStructure(ptr, typeof(ObdelixCaption));

            Marshal.FreeHGlobal(ptr);

            return caption.Text;
        }

        /// <summary>
        /// Disposes each cached glyph that is an Image before clearing, so a replaced or emptied
        /// list does not keep GDI+ images alive.
        /// </summary>
        internal void ClearListForm()
        {
            foreach (ObdelixContainerForm item in this)
            {
                if (item.Glyph != null && item.Glyph is Image)
                    ((Image)item.Glyph).Dispose();
            }
            Clear();
        }

        /// <summary>
        /// Not IDisposable.Dispose: it empties the list, disposing glyphs, and leaves Owner null.
        /// </summary>
        internal void Dispose()
        {
            ClearListForm();
            Owner = null;
        }

        /// <summary>
        /// Appends a new entry with no glyph, then loads the picture for that handle only. The
        /// picture step runs after the bracket, so if Add throws it is skipped.
        /// </summary>
        internal void AddForm(ObdelixFormParam param)
        {
            BeginRequired();
            try
            { 
                ObdelixContainerForm acf = new ObdelixContainerForm();
                acf.Param = param;
                acf.Glyph = null;
                this.Add(acf);
            }
            finally
            {
                EndRequired();
            }
            UpdatePictures(param.FormHandle);
        }

        /// <summary>
        /// Removes only the first entry whose FormHandle matches, then stops looking.
        /// </summary>
        internal void DeleteForm(ObdelixFormParam param)
        {
            for (int i = 0; i < this.Count; i++)
            {
                ObdelixContainerForm f = (ObdelixContainerForm)this[i];
                if (f.Param.FormHandle == param.FormHandle)
                {
                    this.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Copies only ItemType and Layout into the first matching entry; Caption and the other
        /// fields keep their old values. The changed entry is stored back at index i.
        /// </summary>
        internal void UpdateParam(ObdelixFormParam param)
        {
            for (int i = 0; i < this.Count; i++)
            {
                ObdelixContainerForm f = (ObdelixContainerForm)this[i];
                if (f.Param.FormHandle == param.FormHandle)
                {
                    f.Param.ItemType = param.ItemType;
                    f.Param.Layout = param.Layout;
                    this[i] = f;
                    break;
                }
            }
        }

        /// <summary>
        /// Raw-pointer overload: the parameters are unmarshalled first, then matched by FormHandle
        /// as above.
        /// </summary>
        internal void UpdateParam(IntPtr ptr)
        {
            ObdelixFormParam param = ObdelixMarshal.PtrToObdelixFormParam(ptr);

            UpdateParam(param);
        }

        /// <summary>
        /// Returns the position of the first entry with the same FormHandle, or -1 when none
        /// matches or the list is empty.
        /// </summary>
        internal Int32 GetIndex(ObdelixFormParam param)
        {
            for (int i = 0; i < this.Count; i++)
            {
                ObdelixContainerForm f = (ObdelixContainerForm)this[i];
                if (f.Param.FormHandle == param.FormHandle)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same search keyed by a bare handle; IntPtr.Zero matches only an entry whose FormHandle
        /// is zero.
        /// </summary>
        internal Int32 GetIndex(IntPtr FormHandle)
        {
            for (int i = 0; i < this.Count; i++)
            {
                ObdelixContainerForm f = (ObdelixContainerForm)this[i];
                if (f.Param.FormHandle == FormHandle)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Replaces the whole list from an unmanaged array of count ObdelixFormParam items. Old
        /// glyphs are disposed, and the array is unmarshalled and appended in its own order. The
        /// finally block then reloads every picture and asks the owner's pane to rebuild its items,
        /// even if unmarshalling throws. With count 0 the list ends empty and the pane is still
        /// refreshed.
        /// </summary>
        internal void MoveList(IntPtr arrayPtr, int count)
        {
            ClearListForm();
            BeginRequired();
            try
            {
                ObdelixFormParam[] forms = new ObdelixFormParam[count];
                ObdelixContainerForm acf = new ObdelixContainerForm();

                forms = ObdelixMarshal.PtrToObdelixFormParamArray(arrayPtr, count);
                for (int i = 0; i < forms.Length; i++)
                {
                    acf.Glyph = null;
                    acf.Param = forms[i];

                    this.Add(acf);
                }
            }
            finally
            {
                // A zero handle selects every entry in UpdatePictures.
                UpdatePictures(IntPtr.Zero);
                if (Owner.ContainerPane != null)
                {
                    Owner.ContainerPane.SetItemsList();
                }
            }
        }

        /// <summary>
        /// IntPtr.Zero selects every entry; any other handle selects only entries with that
        /// FormHandle. Each selected glyph is replaced by a fresh picture taken from the form.
        /// </summary>
        internal void UpdatePictures(IntPtr FormHandle)
        {
            for (int i = 0; i < this.Count; i++)
            {
                ObdelixContainerForm f = (ObdelixContainerForm)this[i];
                if (FormHandle == IntPtr.Zero || f.Param.FormHandle == FormHandle)
                {
                    f.Glyph = GetPictureFromHandle(f.Param.FormHandle);
                    this[i] = f;
                }
            }
        }

        /// <summary>
        /// True as soon as one form answers msgExistServiceForm with resOk. An empty list instead
        /// falls back to Owner.IsClientLayout; a non-empty list where no form answers resOk gives
        /// false.
        /// </summary>
        internal Boolean ExistClientLayout()
        {
            Boolean result = false;
            for (int i = 0; i < this.Count; i++)
            {
                ObdelixContainerForm f = (ObdelixContainerForm)this[i];
                if ((int)WindowsAPI.SendMessage(f.Param.FormHandle,
                    (int)SubclassMessages.msgExistServiceForm, IntPtr.Zero, IntPtr.Zero) == SubclassMessages.resOk)
                {
                    result = true;
                    break;
                }
            }
            if (this.Count <= 0 && Owner.IsClientLayout)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Sends command 177 to each form in list order and returns true at the first resOk. It
        /// returns false on an empty list or when no form accepts.
        /// </summary>
        internal Boolean ActivateClientLayout()
        {
            Boolean result = false;
            if (this.Count > 0)
            {
                foreach (ObdelixContainerForm item in this)
                {
                    if ((int)WindowsAPI.SendMessage((item).Param.FormHandle,
                        (int)SubclassMessages.msgObdelixCommand, (IntPtr)177, IntPtr.Zero) == SubclassMessages.resOk)
                    {
                        return true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// All-forms check: returns false at the first form that does not answer command 188 with
        /// resOk, and true otherwise, so an empty list gives true.
        /// </summary>
        internal Boolean ExistCompleteRegions()
        {
            if (this.Count > 0)
            {
                foreach (ObdelixContainerForm item in this)
                {
                    if ((int)WindowsAPI.SendMessage((item).Param.FormHandle, 
                        (int)SubclassMessages.msgObdelixCommand, (IntPtr)188, IntPtr.Zero) != SubclassMessages.resOk)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Any-form check that passes the requested state as lParam of command 222. It is false on
        /// an empty list or a missing owner, and true at the first resOk.
        /// </summary>
        internal Boolean ExistAllowedRegionState(Int32 state)
        {
            if (this.Count <= 0 || Owner == null)
            {
                return false;
            }

            foreach (ObdelixContainerForm item in this)
            {
                if ((int)WindowsAPI.SendMessage((item).Param.FormHandle,
                    (int)SubclassMessages.msgObdelixCommand, (IntPtr)222, (IntPtr)state) == SubclassMessages.resOk)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Handles are copied out first, skipping the owner's own window, and the sends run over
        /// that copy. A handler that changes this list during a send therefore does not disturb an
        /// enumeration of it. Command 133 goes to every other form, and the owner hides itself last
        /// through HideByManager, even when the list is empty.
        /// </summary>
        internal void HideAllForm()
        {
            ArrayList array = new ArrayList();
            if (this.Count > 0)
            {
                foreach (ObdelixContainerForm item in this)
                {
                    if (Owner.ObdelixHandle != (item).Param.FormHandle)
                    {
                        array.Add(item.Param.FormHandle);
                    }
                }
            }
            if (array.Count > 0)
            {
                foreach (IntPtr item in array)
                {
                    WindowsAPI.SendMessage(item, (int)SubclassMessages.msgObdelixCommand, (IntPtr)133, IntPtr.Zero);
                }
            }
            Owner.HideByManager();
            array = null;
        }

        /// <summary>
        /// Handle selection works as in UpdatePictures. Picture reloads the glyph and Caption
        /// re-reads the text through GetCaptionFromHandle; any other kind changes nothing.
        /// </summary>
        internal void Refresh(ObdelixRefreshKind rfKind, IntPtr FormHandle)
        {
            for (int i = 0; i < this.Count; i++)
            {
                ObdelixContainerForm f = (ObdelixContainerForm)this[i];
                if (FormHandle == IntPtr.Zero || f.Param.FormHandle == FormHandle)
                {
                    switch (rfKind)
                    {
                        case ObdelixRefreshKind.Picture:
                            f.Glyph = GetPictureFromHandle(f.Param.FormHandle);
                            this[i] = f;
                            break;

                        case ObdelixRefreshKind.Caption:
                            f.Param.Caption = GetCaptionFromHandle(f.Param.FormHandle);
                            this[i] = f;
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Setting OwnerDraw in the constructor makes the menu call OnMeasureItem and OnDrawItem, and
    /// drawing is handed to the pane.
    /// </summary>
    internal class ObdelixMenuItem : System.Windows.Forms.MenuItem
    {
        internal ObdelixContainerPane fContainerPane;

        internal ObdelixMenuItem(ObdelixContainerPane AContainerPane)
        {
            fContainerPane = AContainerPane;
            this.OwnerDraw = true;
        }

        /// <summary>
        /// Measures the text in the font it is shown in: bold for the default item, regular
        /// otherwise. The system menu font is tried first; if building it throws, the pane's font
        /// in the same style is used.
        /// </summary>
        protected override void OnMeasureItem(System.Windows.Forms.MeasureItemEventArgs e)
        {
            WindowsAPI.LogFontStyles fsWeight = WindowsAPI.LogFontStyles.FW_NORMAL;
            System.Drawing.FontStyle fsStyle = System.Drawing.FontStyle.Regular;
            if (this.DefaultItem)
            {
                fsWeight = FenveRa.Extensions.WindowsAPI.LogFontStyles.FW_BOLD;
                fsStyle = System.Drawing.FontStyle.Bold;
            }
            System.Drawing.Font font = null;
            try
            {
                font = System.Drawing.Font.FromLogFont(FenveRa.Extensions.WindowsAPI.GetSystemFont(FenveRa.Extensions.WindowsAPI.NCFont.ncMenuFont, fsWeight));
            }
            catch 
            {
                font = new System.Drawing.Font(fContainerPane.Font, fsStyle);
            }

            System.Drawing.SizeF size = new System.Drawing.SizeF();
            try
            {
                size = e.Graphics.MeasureString(this.Text, font);
            }
            finally
            {
                // The font is disposed whichever branch created it, even if measuring throws.
                font.Dispose();
            }

            // The text is padded by 17 pixels on each side, so a text 60 pixels wide gives 17 + 60
            // + 17 = 94.
            e.ItemWidth = 17 + size.ToSize().Width + 17;
            if (fContainerPane != null)
            {
                // Height comes from the pane; 22 is used when there is no pane.
                e.ItemHeight = fContainerPane.TaskMenuItemHeight;
            }
            else
            {
                e.ItemHeight = 22;
            }
                
        }

        protected override void OnDrawItem(System.Windows.Forms.DrawItemEventArgs e)
        {
            if (fContainerPane != null)
            {
                fContainerPane.DrawMenuItem(e.Graphics, this, e.Bounds, e.State);
            }
        }
    }

    internal class ObdelixContextMenu : System.Windows.Forms.ContextMenu
    {
        private ObdelixContainerPane fContainerPane;

        public ObdelixContextMenu(ObdelixContainerPane AContainerPane)
        {
            fContainerPane = AContainerPane;
            this.MenuItems.Clear();
        }

        /// <summary>
        /// Rebuilds the menu from scratch in container order, one item per entry with its caption.
        /// The item whose form handle equals the given form's Handle is marked as default, and each
        /// new item gets ItemClick attached.
        /// </summary>
        internal void UpdateItems(ObdelixContainer obdelixContainer, OBDELIXForm obdelixForm)
        {
            obdelixContainer.BeginRequired();
            try
            {
                this.MenuItems.Clear();
                foreach (ObdelixContainerForm item in obdelixContainer)
                {
                    ObdelixMenuItem mi = new ObdelixMenuItem(fContainerPane);
                    mi.Text = item.Param.Caption;
                    this.MenuItems.Add(mi);
                    mi.Click += new System.EventHandler(this.ItemClick);
                    if (obdelixForm.Handle == item.Param.FormHandle)
                    {
                        mi.DefaultItem = true;
                    }
                }
            }
            finally
            {
                obdelixContainer.EndRequired();
            }
        }

        /// <summary>
        /// Relies on menu order matching container order: the clicked item's index is used as a
        /// container index and marked as default. The owner extracts that form only if its current
        /// FormParam sits at a different index.
        /// </summary>
        private void ItemClick(System.Object sender, System.EventArgs args)
        {
            OBDELIXForm obdelixForm = fContainerPane.ObdelixControl;
            ObdelixContainer obdelixContainer = fContainerPane.ContainerForm;
            Int32 index = this.MenuItems.IndexOf((ObdelixMenuItem)(sender));
            this.MenuItems[index].DefaultItem = true;

            if (obdelixContainer.GetIndex(obdelixForm.FormParam) != index)
            {
                obdelixForm.ObdelixExtract(index);
            }
        }

        /// <summary>
        /// Requires a control that has a window handle and is visible. It stores that control in
        /// the base menu's non-public sourceControl field through reflection and raises Popup. It
        /// then converts pos from client to screen coordinates and opens the menu with the given
        /// TrackPopupMenuEx flags, owned by the control's window.
        /// </summary>
        private void Show(System.Windows.Forms.Control control, System.Drawing.Point pos, Int32 flags)
        {
            if (control == null)
            {
                throw new System.ArgumentNullException("control");
            }
            if ((!control.IsHandleCreated || !control.Visible))
            {
                throw new System.ArgumentException("OBDELIXContextMenu Invalid Parent", "control");
            }
            this.GetType().InvokeMember("sourceControl", System.Reflection.BindingFlags.SetField | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, this, new object[] { control });
            OnPopup(System.EventArgs.Empty);
            pos = control.PointToScreen(pos);
            WindowsAPI.TrackPopupMenuEx(new HandleRef(this, this.Handle), flags, pos.X, pos.Y, new HandleRef(control, control.Handle), IntPtr.Zero);
        }

        /// <summary>
        /// Picks one of two fixed flag values for Show by alignment; any value other than Left
        /// takes the second.
        /// </summary>
        public void ShowAlign(System.Windows.Forms.Control control, System.Drawing.Point pos, System.Windows.Forms.LeftRightAlignment alignment)
        {
            if (alignment == System.Windows.Forms.LeftRightAlignment.Left)
            {
                Show(control, pos, 74);
            }
            else
            {
                Show(control, pos, 66);
            }
        }
    }

    /// <summary>
    /// Layered popup window kept out of the taskbar. Its content is rendered through Draw into a
    /// bitmap that is handed to UpdateLayeredWindow.
    /// </summary>
    internal class OBDELIXLayeredForm : System.Windows.Forms.Form
    {
        internal OBDELIXLayeredForm()
        {
            this.ShowInTaskbar = false;
        }

        private IntPtr obdelixHandle = IntPtr.Zero;
        /// <summary>
        /// Caches Handle on first read. Reading Handle creates the window if it does not exist yet,
        /// and later reads return the cached value.
        /// </summary>
        public IntPtr ObdelixHandle
        {
            get
            {
                if (obdelixHandle == IntPtr.Zero)
                {
                    obdelixHandle = this.Handle;
                }
                return obdelixHandle;
            }
        }

        private Byte alpha = 255; //255 = opaque
        /// <summary>
        /// Constant opacity passed to the blend function; subclasses override it.
        /// </summary>
        public virtual Byte Alpha
        {
            get { return alpha; }
        }

        /// <summary>
        /// Replaces the window style with WS_CLIPSIBLINGS alone and sets a fixed extended style,
        /// discarding the style values the base form supplied.
        /// </summary>
        protected override System.Windows.Forms.CreateParams CreateParams
        {
            get
            {
                System.Windows.Forms.CreateParams baseParams = base.CreateParams;
                baseParams.Style = WindowsAPI.WS_CLIPSIBLINGS;
                baseParams.ExStyle = 0x000800A0;
                return baseParams;
            }
        }

        internal virtual void Draw(System.Drawing.Graphics canvas, System.Drawing.Rectangle rect) { }

        /// <summary>
        /// Repaints only when the size changes: Draw paints a bitmap of the new size, which is
        /// turned into an HBITMAP with a fully transparent background color, pushed to the layer
        /// and deleted. A pure move skips the repaint and keeps the earlier layer content. The
        /// window is always moved, resized and shown without activation.
        /// </summary>
        internal virtual void UpdatePos(WindowsAPI.WINDOWPOS wPos)
        {
            if (wPos.cx != this.Width || wPos.cy != this.Height)
            {
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(wPos.cx, wPos.cy);
                System.Drawing.Graphics gp = System.Drawing.Graphics.FromImage(bitmap);
                Draw(gp, new System.Drawing.Rectangle(0, 0, wPos.cx, wPos.cy));
                IntPtr hBitmap = bitmap.GetHbitmap(System.Drawing.Color.FromArgb(0, 0, 0, 0));
                UpdateLayer(wPos, hBitmap);
                WindowsAPI.DeleteObject(hBitmap);

                gp.Dispose();
                bitmap.Dispose();
            }
            WindowsAPI.SetWindowPosAndRestoreStyle(ObdelixHandle, IntPtr.Zero, wPos.x, wPos.y, wPos.cx, wPos.cy, WindowsAPI.SWP_SHOWWINDOW | WindowsAPI.SWP_NOACTIVATE);
        }

        /// <summary>
        /// Selects the bitmap into a memory DC compatible with the screen. UpdateLayeredWindow then
        /// copies it from source point (0,0) to the window at wPos with ULW_ALPHA and a blend built
        /// from Alpha. The previous object is put back into the memory DC before that DC is
        /// deleted.
        /// </summary>
        private void UpdateLayer(WindowsAPI.WINDOWPOS wPos, IntPtr bitmap)
        {
            IntPtr screenDC = WindowsAPI.GetDC(WindowsAPI.GetDesktopWindow());
            IntPtr memoDC = WindowsAPI.CreateCompatibleDC(screenDC);
            IntPtr lastMemo = WindowsAPI.SelectObject(memoDC, bitmap);

            System.Drawing.Point layoutPos = new System.Drawing.Point(wPos.x, wPos.y);
            System.Drawing.Size layoutSize = new System.Drawing.Size(wPos.cx, wPos.cy);
            System.Drawing.Point srcPos = new System.Drawing.Point(0, 0);

            FenveRa.Extensions.WindowsAPI.BLENDFUNCTION blend = new FenveRa.Extensions.WindowsAPI.BLENDFUNCTION(0, 0, this.Alpha, 1);
            WindowsAPI.UpdateLayeredWindow(ObdelixHandle, screenDC, ref layoutPos, ref layoutSize, memoDC, ref srcPos, 0, ref blend, WindowsAPI.ULW_ALPHA);


            WindowsAPI.SelectObject(memoDC, lastMemo);
            // The screen DC from GetDC is released here.
            WindowsAPI.ReleaseDC(WindowsAPI.GetDesktopWindow(), screenDC);
            WindowsAPI.DeleteDC(memoDC);
        }
    }

    internal class ObdelixSplitterFrame : OBDELIXLayeredForm
    {
        ObdelixContainerPane pane;
        internal ObdelixSplitterFrame(ObdelixContainerPane containerPane)
        {
            pane = containerPane;
        }

        /// <summary>
        /// 127 out of 255 makes the splitter frame about half transparent.
        /// </summary>
        public override byte Alpha
        {
            get
            {
                return 127;
            }
        }

        /// <summary>
        /// Drawing is left to the pane; with no pane the bitmap stays blank.
        /// </summary>
        internal override void  Draw(System.Drawing.Graphics canvas, System.Drawing.Rectangle rect)
        {
            if (pane != null)
            {
                pane.DrawFrameSplitter(canvas, rect);
            }
        }
    }
}
