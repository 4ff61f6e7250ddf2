/*
 * Supplies the two drag-feedback cursors. Each is loaded once from an embedded .ico resource and
 * cached in a static field for all later calls.
 */
using System.Windows.Forms;
using System.Security.Permissions;
using Microsoft.Win32;
namespace FenveRa.Extensions
{
    internal class ObdelixCursors
    {
        /// <summary>
        /// Each field stays null until its property first runs. After that the same Cursor is
        /// returned every time and is never reloaded or disposed here.
        /// </summary>
        private static Cursor dragValid;
        private static Cursor dragInvalid;
        public static Cursor DragValid
        {
            get 
            {
                if (dragValid != null)
                    return dragValid;
                System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                // The resource name is the path from Utils.GetResourcePath plus the file name, so
                // it must match the embedded resource exactly.
                System.IO.Stream myStream = myAssembly.GetManifestResourceStream(Utils.GetResourcePath() + ".OBDELIXDragValid.ico");
                dragValid = new Cursor(myStream);
                return dragValid;
            }
        }
        public static Cursor DragInvalid
        {
            get
            {
                if (dragInvalid != null)
                    return dragInvalid;
                System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                System.IO.Stream myStream = myAssembly.GetManifestResourceStream(Utils.GetResourcePath() + ".OBDELIXDragInvalid.ico");
                dragInvalid = new Cursor(myStream);
                return dragInvalid;
            }
        }

    }
}
