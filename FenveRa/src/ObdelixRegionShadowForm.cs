using System;
using System.Drawing;
using System.Windows.Forms;
using FenveRa.Extensions;

namespace FenveRa
{
    /// <summary>Borderless top-most tool window laid over a host window; it never takes the focus.</summary>
    internal class ObdelixRegionShadowForm : Form
    {
        internal ObdelixRegionShadowForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
        }

        internal IntPtr ObdelixHandle
        {
            get { return Handle; }
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x08000080; // WS_EX_NOACTIVATE | WS_EX_TOOLWINDOW
                return cp;
            }
        }
    }

    /// <summary>The half-transparent preview of the place a dragged region would take.</summary>
    internal class ObdelixRegionDragPanel : ObdelixRegionShadowForm
    {
        internal ObdelixRegionDragPanel(ObdelixRegionDragContainer owner)
        {
            Owner = owner;
            BackColor = SystemColors.Highlight;
            Opacity = 0.4;
        }

        internal void SetPosition(int x, int y, int width, int height)
        {
            SetBounds(x, y, width, height);
        }
    }
}
