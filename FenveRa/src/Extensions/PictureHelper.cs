using System;
using System.Drawing;
using System.Windows.Forms;

namespace FenveRa.Extensions
{
    internal static class PictureHelper
    {
        // The icon of the form living in this process under the handle; a copy is given, since
        // the caller disposes the pictures it caches. A handle of no such form leaves image as is.
        public static void GetPictureFromObdelixForm(IntPtr handle, ref Image image)
        {
            OBDELIXForm form = Control.FromHandle(handle) as OBDELIXForm;
            if (form != null && form.IconImage != null)
                image = new Bitmap(form.IconImage);
        }
    }
}
