using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace FenveRa.Extensions
{
    /// <summary>
    /// Base of the region panes: the host's Office colour theme, the colours drawn from it and the
    /// screen scaling. It follows theme changes through a hidden broadcast window.
    /// </summary>
    internal class ObdelixTheme : Control
    {
        internal class WndColors { public Color Border; public Color Background; }
        internal class BtnColors { public Color Border; public Color FocusedBegin; public Color FocusedEnd; public Color SelectedBegin; }
        internal class ItemColors { public Color Background; public Color Border; public Color Pressed; public Color Selected; }
        internal class MenuColors { public Color ItemBackground; public Color ItemBorder; public Color ItemIconArea; public Color ItemSelected; }

        internal WndColors fWndColor = new WndColors();
        internal BtnColors fBtnColor = new BtnColors();
        internal ItemColors fItemColor = new ItemColors();
        internal MenuColors fMenuColor = new MenuColors();

        private OBDELIXHostVersion appVersion;
        private int itemType;
        private IntPtr hostHandle = IntPtr.Zero;
        private ThemeColorIndex themeIndex = ThemeColorIndex.Unknown;
        private double dpiRatio = 1;
        private ObdelixMSOTheme msoTheme;
        private Bitmap themeResourceBitmap;
        private Bitmap themeResourceBitmapT;

        internal OBDELIXHostVersion AppVersion { get { return appVersion; } }
        internal int ItemType { get { return itemType; } }
        internal IntPtr HostHandle { get { return hostHandle; } }
        internal ThemeColorIndex ThemeIndex { get { return themeIndex; } }

        /// <summary>
        /// Screen DPI over 96, e.g. 1.5 at 144 DPI.
        /// </summary>
        internal double DPIratio { get { return dpiRatio; } }

        /// <summary>
        /// Header image of the theme; null when the assembly carries none.
        /// </summary>
        internal Bitmap ThemeResourceBitmap
        {
            get
            {
                if (themeResourceBitmap == null)
                    themeResourceBitmap = LoadBitmap("ObdelixTheme.bmp");
                return themeResourceBitmap;
            }
        }

        /// <summary>
        /// Button glyph image of the classic design; null when the assembly carries none.
        /// </summary>
        internal Bitmap ThemeResourceBitmapT
        {
            get
            {
                if (themeResourceBitmapT == null)
                    themeResourceBitmapT = LoadBitmap("ObdelixThemeT.bmp");
                return themeResourceBitmapT;
            }
        }

        private static Bitmap LoadBitmap(string name)
        {
            System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(Utils.GetResourcePath() + "." + name);
            return stream == null ? null : new Bitmap(stream);
        }

        internal virtual void Initialize(int AppVersion, int ItemType, IntPtr AHostHandle)
        {
            appVersion = (OBDELIXHostVersion)AppVersion;
            itemType = ItemType;
            hostHandle = AHostHandle;
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                dpiRatio = g.DpiX / 96.0;
            if (msoTheme == null)
                msoTheme = new ObdelixMSOTheme(this, appVersion);
            DoThemeChanged();
        }

        internal virtual void DoThemeChanged()
        {
            themeIndex = GetThemeIndex((int)appVersion);
            Color border = SystemColors.ControlDark;
            Color back = SystemColors.Control;
            switch (themeIndex)
            {
                case ThemeColorIndex.Office2007_Blue:
                case ThemeColorIndex.Office2010_Blue:
                    border = Color.FromArgb(101, 147, 207); back = Color.FromArgb(191, 219, 255); break;
                case ThemeColorIndex.Office2007_Silver:
                case ThemeColorIndex.Office2010_Silver:
                    border = Color.FromArgb(111, 112, 116); back = Color.FromArgb(208, 212, 221); break;
                case ThemeColorIndex.Office2007_Black:
                case ThemeColorIndex.Office2010_Black:
                    border = Color.FromArgb(76, 83, 92); back = Color.FromArgb(83, 83, 83); break;
                case ThemeColorIndex.Office2013_White:
                    border = Color.FromArgb(171, 171, 171); back = Color.White; break;
                case ThemeColorIndex.Office2013_LightGray:
                    border = Color.FromArgb(171, 171, 171); back = Color.FromArgb(241, 241, 241); break;
                case ThemeColorIndex.Office2013_DarkGray:
                    border = Color.FromArgb(134, 134, 134); back = Color.FromArgb(229, 229, 229); break;
            }
            fWndColor.Border = border;
            fWndColor.Background = back;
            if (themeIndex == ThemeColorIndex.Unknown)
            {
                fBtnColor.Border = SystemColors.Highlight;
                fBtnColor.FocusedBegin = SystemColors.ControlLightLight;
                fBtnColor.FocusedEnd = SystemColors.ControlLight;
                fBtnColor.SelectedBegin = SystemColors.ControlDark;
            }
            else
            {
                fBtnColor.Border = Color.FromArgb(255, 189, 105);
                fBtnColor.FocusedBegin = OfficeColor.cl2007StyleBtnFocusedBegin;
                fBtnColor.FocusedEnd = Color.FromArgb(255, 208, 145);
                fBtnColor.SelectedBegin = OfficeColor.cl2007StyleBtnSelectedBegin;
            }
            fItemColor.Background = back;
            fItemColor.Border = border;
            fItemColor.Selected = fBtnColor.FocusedEnd;
            fItemColor.Pressed = fBtnColor.SelectedBegin;
            fMenuColor.ItemBackground = SystemColors.Window;
            fMenuColor.ItemBorder = fBtnColor.Border;
            fMenuColor.ItemIconArea = back;
            fMenuColor.ItemSelected = fBtnColor.FocusedBegin;
        }

        /// <summary>
        /// The Office colour scheme the user chose: 2007 and 2010 keep it as Theme (1 blue,
        /// 2 silver, 3 black), 2013 and later as UI Theme (0 white, 1 light gray, 2 dark gray).
        /// Earlier versions have no scheme.
        /// </summary>
        internal static ThemeColorIndex GetThemeIndex(int appVersion)
        {
            if (appVersion < (int)OBDELIXHostVersion.v2007)
                return ThemeColorIndex.Unknown;
            string valueName = appVersion >= (int)OBDELIXHostVersion.v2013 ? "UI Theme" : "Theme";
            int value = -1;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(String.Format(@"Software\Microsoft\Office\{0}.0\Common", appVersion)))
            {
                if (key != null && key.GetValue(valueName) is int)
                    value = (int)key.GetValue(valueName);
            }
            if (appVersion >= (int)OBDELIXHostVersion.v2013)
            {
                switch (value)
                {
                    case 1: return ThemeColorIndex.Office2013_LightGray;
                    case 2: return ThemeColorIndex.Office2013_DarkGray;
                    default: return ThemeColorIndex.Office2013_White;
                }
            }
            if (appVersion == (int)OBDELIXHostVersion.v2007)
            {
                switch (value)
                {
                    case 2: return ThemeColorIndex.Office2007_Silver;
                    case 3: return ThemeColorIndex.Office2007_Black;
                    default: return ThemeColorIndex.Office2007_Blue;
                }
            }
            switch (value)
            {
                case 1: return ThemeColorIndex.Office2010_Blue;
                case 3: return ThemeColorIndex.Office2010_Black;
                default: return ThemeColorIndex.Office2010_Silver;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (msoTheme != null)
                {
                    msoTheme.DestroyHandle();
                    msoTheme = null;
                }
                if (themeResourceBitmap != null)
                {
                    themeResourceBitmap.Dispose();
                    themeResourceBitmap = null;
                }
                if (themeResourceBitmapT != null)
                {
                    themeResourceBitmapT.Dispose();
                    themeResourceBitmapT = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
