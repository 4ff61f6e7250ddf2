/*
 * Keeps an off-screen GDI memory device context, with a compatible bitmap selected into it, that
 * is reused across paints and recreated only when a larger size is requested. ResetDC must run
 * before DC or UpdateDC are used. UpdateDC copies the source image into the buffer at most once
 * per ResetDC, and Dispose puts back the original bitmap, then deletes the buffer bitmap and the
 * DC.
 */
using System;
using System.Windows.Forms;
using System.Security.Permissions;

namespace FenveRa.Extensions
{
    internal class OBDELIXIntGraphics
    {
        private int width;
        private int height;
        private int rop;
        private bool enableUpdate;

        private IntPtr dc = IntPtr.Zero;
        private IntPtr bitmap = IntPtr.Zero;
        private IntPtr oldBitmap = IntPtr.Zero;
        internal IntPtr DC
        {
            get
            {
                return dc;
            }
        }
        internal OBDELIXIntGraphics()
        {
        }

        private void ReleaseGraphics()
        {
            if (dc != IntPtr.Zero)
            {

                // Selects the DC's original bitmap back, so the buffer bitmap can be deleted.
                WindowsAPI.SelectObject(dc, oldBitmap);

                if (bitmap != IntPtr.Zero)
                {
                    WindowsAPI.DeleteObject(bitmap);
                }
                bitmap = IntPtr.Zero;
                WindowsAPI.DeleteDC(dc);
                dc = IntPtr.Zero;
            }
        }

        internal void Dispose()
        {
            ReleaseGraphics();
        }

        /// <summary>
        /// Keeps the current buffer unless none exists or the request is wider or taller. For
        /// example, a 400x300 buffer serves a 200x100 request and keeps its 400x300 size, while a
        /// 500x300 request rebuilds it at 500x300. The raster operation and the one-shot update
        /// flag are set on every call. SourceDC is released back to Handle only when the buffer is
        /// rebuilt.
        /// </summary>
        internal IntPtr ResetDC(IntPtr Handle, IntPtr SourceDC, int AWidth, int AHeight, int ARop)
        {
            this.rop = ARop;
            this.enableUpdate = true;

            Boolean reset = true;

            if (this.dc != IntPtr.Zero)
                reset = (width < AWidth || height < AHeight);

            if (reset)
            {
                this.width = AWidth;
                this.height = AHeight;
                ReleaseGraphics();
                this.dc = WindowsAPI.CreateCompatibleDC(SourceDC);
                this.bitmap = WindowsAPI.CreateCompatibleBitmap(SourceDC, width, height);
                WindowsAPI.ReleaseDC(Handle, SourceDC);
                this.oldBitmap = WindowsAPI.SelectObject(this.dc, this.bitmap);


            }

            return this.dc;
        }

        /// <summary>
        /// Copies only on the first call after ResetDC, using the stored size and raster operation.
        /// Later calls do nothing until ResetDC runs again, so several regions that share one
        /// buffer fill it only once.
        /// </summary>
        internal void UpdateDC(IntPtr SourceDC)
        {
            if (enableUpdate)
            {
                WindowsAPI.BitBlt(dc, 0, 0, width, height, SourceDC, 0, 0, rop);
            }
            enableUpdate = false;
        }
    }
}
