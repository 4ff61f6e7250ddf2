/*
 * Locates the handle of a custom task pane docked to one side of an Office host window. The static
 * Find turns an OBDELIXWindowLayout into a FindWindowCondition that combines AnyVisibleState with
 * one dock flag. It passes that condition to the Find inherited from FindOutlookWindowObject,
 * inside a using block. The 2007, 2010 and 2013 overrides share a two-step search. They first find
 * the host's dock container for the requested side, then find within it an MsoCommandBar child
 * matched by Utils.ServiceCTPCaption. The 2000, 2002 and 2003 overrides throw instead of
 * searching.
 */
using System;
using System.Windows.Forms;
using FenveRa.Extensions;

namespace FenveRa
{
    class OfficeTaskPaneFinder:FindOutlookWindowObject
    {
        public OfficeTaskPaneFinder(OBDELIXHostVersion hostVersion)
            : base(hostVersion)
        {
        }

        /// <summary>
        /// These versions throw a plain Exception instead of returning IntPtr.Zero, so a caller
        /// reaching them must handle the exception.
        /// </summary>
        protected override IntPtr FindIn2000(IntPtr HostHandle, FindWindowCondition condition)  { throw new Exception("Not supported version"); }
        protected override IntPtr FindIn2002(IntPtr HostHandle, FindWindowCondition condition) { throw new Exception("Not supported version"); }
        protected override IntPtr FindIn2003(IntPtr HostHandle, FindWindowCondition condition) { throw new Exception("Not supported version"); }

        /// <summary>
        /// The mask keeps only the four dock bits, and a case matches only when exactly one of them
        /// is set. With DockLeft | DockRight, the masked value matches no case, DockFlag stays
        /// empty and the method returns IntPtr.Zero. The non-dock bits of condition, such as
        /// AnyVisibleState, do not affect this choice.
        /// </summary>
        protected override IntPtr FindIn2007(IntPtr HostHandle, FindWindowCondition condition) 
        {
            string DockFlag = string.Empty;
            switch (condition & (FindWindowCondition.DockLeft | FindWindowCondition.DockTop | FindWindowCondition.DockRight| FindWindowCondition.DockBottom))
            {
                case FindWindowCondition.DockLeft: DockFlag = "MsoDockLeft"; break;
                case FindWindowCondition.DockTop: DockFlag = "MsoDockTop"; break;
                case FindWindowCondition.DockRight: DockFlag = "MsoDockRight"; break;
                case FindWindowCondition.DockBottom: DockFlag = "MsoDockBottom"; break;
            }

            if (DockFlag != string.Empty)
            {
                // The dock container is searched directly under the host, whether it is visible or
                // not.
                IntPtr WindowHandle = this.InternalFindChildWindow(HostHandle, DockFlag, "", "", false, FindWindowCondition.AnyVisibleState);
                // When no container exists for that side, its IntPtr.Zero is returned unchanged
                // and the second search is skipped.
                if (WindowHandle != IntPtr.Zero) // CTP Window find
                {
                    // The second search starts from the container, not the host, so a pane docked
                    // on another side is never returned.
                    WindowHandle = this.InternalFindChildWindow(WindowHandle,
                                                                Utils.ServiceCTPCaption,
                                                                "MsoCommandBar",
                                                                "",
                                                                true,//IsSkipNotWindowComands
                                                                FindWindowCondition.AnyVisibleState);
                }
                // This is IntPtr.Zero when the container exists but holds no matching command bar.
                return WindowHandle;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Identical to FindIn2007 except that the second search passes WindowMustVisible. A hidden
        /// pane therefore yields IntPtr.Zero here, while the 2007 and 2013 overrides would return
        /// its handle.
        /// </summary>
        protected override IntPtr FindIn2010(IntPtr HostHandle, FindWindowCondition condition) 
        {
            string DockFlag = string.Empty;
            switch (condition & (FindWindowCondition.DockLeft | FindWindowCondition.DockTop | FindWindowCondition.DockRight| FindWindowCondition.DockBottom))
            {
                case FindWindowCondition.DockLeft: DockFlag = "MsoDockLeft"; break;
                case FindWindowCondition.DockTop: DockFlag = "MsoDockTop"; break;
                case FindWindowCondition.DockRight: DockFlag = "MsoDockRight"; break;
                case FindWindowCondition.DockBottom: DockFlag = "MsoDockBottom"; break;
            }

            if (DockFlag != string.Empty)
            {
                IntPtr WindowHandle = this.InternalFindChildWindow(HostHandle, DockFlag, "", "", false, FindWindowCondition.AnyVisibleState);
                if (WindowHandle != IntPtr.Zero) // CTP Window find
                {
                    WindowHandle = this.InternalFindChildWindow(WindowHandle,
                                                                Utils.ServiceCTPCaption,
                                                                "MsoCommandBar",
                                                                "",
                                                                true,//IsSkipNotWindowComands
                                                                FindWindowCondition.WindowMustVisible);
                }
                return WindowHandle;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Same steps and visibility rule as FindIn2007.
        /// </summary>
        protected override IntPtr FindIn2013(IntPtr HostHandle, FindWindowCondition condition) 
        {
            string DockFlag = string.Empty;
            switch (condition & (FindWindowCondition.DockLeft | FindWindowCondition.DockTop | FindWindowCondition.DockRight| FindWindowCondition.DockBottom))
            {
                case FindWindowCondition.DockLeft: DockFlag = "MsoDockLeft"; break;
                case FindWindowCondition.DockTop: DockFlag = "MsoDockTop"; break;
                case FindWindowCondition.DockRight: DockFlag = "MsoDockRight"; break;
                case FindWindowCondition.DockBottom: DockFlag = "MsoDockBottom"; break;
            }

            if (DockFlag != string.Empty)
            {
                IntPtr WindowHandle = this.InternalFindChildWindow(HostHandle, DockFlag, "", "", false, FindWindowCondition.AnyVisibleState);
                if (WindowHandle != IntPtr.Zero) // CTP Window find
                {
                    WindowHandle = this.InternalFindChildWindow(WindowHandle,
                                                                Utils.ServiceCTPCaption,
                                                                "MsoCommandBar",
                                                                "",
                                                                true,//IsSkipNotWindowComands
                                                                FindWindowCondition.AnyVisibleState);
                }
                return WindowHandle;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// These four helpers test one dock bit each. Unlike the switch above, they return true
        /// even when other dock bits are set as well.
        /// </summary>
        private bool IsDockRight (FindWindowCondition condition)
        {
            return (condition & FindWindowCondition.DockRight) == FindWindowCondition.DockRight;
        }

        private bool IsDockLeft (FindWindowCondition condition)
        {
            return (condition & FindWindowCondition.DockLeft) == FindWindowCondition.DockLeft;
        }

        private bool IsDockTop (FindWindowCondition condition)
        {
            return (condition & FindWindowCondition.DockTop) == FindWindowCondition.DockTop;
        }

        private bool IsDockBottom(FindWindowCondition condition)
        {
            return (condition & FindWindowCondition.DockBottom) == FindWindowCondition.DockBottom;
        }

        /// <summary>
        /// Each layout case returns inside the using block, so the finder is disposed on every
        /// path. A layout value other than the four dock values skips the switch and yields
        /// IntPtr.Zero.
        /// </summary>
        public static IntPtr Find(OBDELIXHostVersion hostVersion, IntPtr hostHandle, OBDELIXWindowLayout windowLayout)
        {
            using (OfficeTaskPaneFinder finder = new OfficeTaskPaneFinder(hostVersion))
            {
                switch(windowLayout)
                {
                    case OBDELIXWindowLayout.DockBottom : return finder.Find(hostHandle, FindWindowCondition.AnyVisibleState | FindWindowCondition.DockBottom);
                    case OBDELIXWindowLayout.DockLeft: return finder.Find(hostHandle, FindWindowCondition.AnyVisibleState | FindWindowCondition.DockLeft);
                    case OBDELIXWindowLayout.DockRight: return finder.Find(hostHandle, FindWindowCondition.AnyVisibleState | FindWindowCondition.DockRight);
                    case OBDELIXWindowLayout.DockTop: return finder.Find(hostHandle, FindWindowCondition.AnyVisibleState | FindWindowCondition.DockTop);
                }
            }
            return IntPtr.Zero;
        }
    }
}
