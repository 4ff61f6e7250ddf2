using System;
using System.Windows.Forms;
using FenveRa.Extensions;


namespace FenveRa
{
    class ToDoBarFinder : FindOutlookWindowObject
    {
        public ToDoBarFinder(OBDELIXHostVersion hostVersion)
            : base(hostVersion)
        {
        }

        /// <summary>
        /// As in OfficeTaskPaneFinder, these versions throw rather than return IntPtr.Zero.
        /// </summary>
        protected override IntPtr FindIn2000(IntPtr HostHandle, FindWindowCondition condition)  { throw new Exception("Not supported version"); }
        protected override IntPtr FindIn2002(IntPtr HostHandle, FindWindowCondition condition) { throw new Exception("Not supported version"); }
        protected override IntPtr FindIn2003(IntPtr HostHandle, FindWindowCondition condition) { throw new Exception("Not supported version"); }
        
        /// <summary>
        /// The condition argument is not consulted; only the host handle drives the search.
        /// </summary>
        protected override IntPtr FindIn2007(IntPtr HostHandle, FindWindowCondition condition) 
        {
            // Попытка найти ToDoBar 
            string foundClassName = string.Empty;
            IntPtr WunderbarHandle = this.InternalFindChildWindowWithControlID(HostHandle, "", "AfxWndW", "", false, 104/*id*/);
            IntPtr NetUIHWNDHostHandle  = Utils.FindWindowFromPath(WunderbarHandle, @"WUNDERBAR\NetUINativeHWNDHost\NetUIHWND\NetUICtrlNotifySink\",ref foundClassName, true);

            // The two GetParent steps climb from the handle found for the path. The zero checks
            // stop the climb once a lookup has failed, so a missing bar gives IntPtr.Zero.
            if (NetUIHWNDHostHandle != IntPtr.Zero)
                NetUIHWNDHostHandle = WindowsAPI.GetParent(NetUIHWNDHostHandle);

            // Найдем ToDoBar TrayForm
            if (NetUIHWNDHostHandle != IntPtr.Zero)
                NetUIHWNDHostHandle = WindowsAPI.GetParent(NetUIHWNDHostHandle);

            return NetUIHWNDHostHandle;
        }

        /// <summary>
        /// IntPtr.Zero is passed as SetRedrawWindow and the location result is discarded, so
        /// callers get only the handle.
        /// </summary>
        protected override IntPtr FindIn2010(IntPtr HostHandle, FindWindowCondition condition)
        {
            ToDoBar2010Location Location;
            return this.FindToDoBar2010(HostHandle, IntPtr.Zero, out Location);
        }

        /// <summary>
        /// This calls FindToDoBar2010, not FindToDoBar2013. The two methods have the same body, so
        /// the result is the same.
        /// </summary>
        protected override IntPtr FindIn2013(IntPtr HostHandle, FindWindowCondition condition) 
        {
            ToDoBar2010Location Location;
            return this.FindToDoBar2010(HostHandle, IntPtr.Zero, out Location);
        }


        /// <summary>
        /// Searches in two steps: first the NetUINativeHWNDHost child with control ID 104 under the
        /// host, then a NetUIHWND child beneath that window.
        /// </summary>
        public IntPtr FindNetUINativeHWNDHost(IntPtr HostHandle)
        {
            //lower way
            IntPtr hwnd = this.InternalFindChildWindowWithControlID(HostHandle, string.Empty, "NetUINativeHWNDHost", string.Empty, false, 104/*id*/);
            return this.FindChildWindowV(hwnd, "", "NetUIHWND", "", false, false);
        }

        /// <summary>
        /// Serves as the custom check for the control-ID-109 search. A candidate passes only if it
        /// has a child window and none of them is an "Icon View" SysListView32. A window whose only
        /// child is that list view is rejected.
        /// </summary>
        internal bool ExistsChildWindow(IntPtr Handle)
        {
            bool exists = WindowsAPI.ExistsChildWindow(Handle);
            if (exists)
            {
                bool exlvIconView = (this.FindChildWindowV(Handle, "Icon View", "SysListView32", "", false, false) != IntPtr.Zero);
                if (exlvIconView == true)
                    exists = false;
            }
            return exists;
        }

        
        
            
 
        /// <summary>
        /// Same search order and results as FindToDoBar2010.
        /// </summary>
        public IntPtr FindToDoBar2013(IntPtr HostHandle,IntPtr SetRedrawWindow,out ToDoBar2010Location Location)
        {            
            // Найдем окно с мало-мальски подходящими размерами

            IntPtr TaskListHandle = IntPtr.Zero;
             TaskListHandle = this.InternalFindChildWindowWithControlID(HostHandle, string.Empty, "SUPERGRID", string.Empty, false, 4709/*id*/);

            if (WindowsAPI.IsWindowVisibleSetRedraw(TaskListHandle, SetRedrawWindow)
                && !(WindowIsHorizontalStrip(TaskListHandle)))
            {
                Location = ToDoBar2010Location.NormalToDoBar | ToDoBar2010Location.TaskList;
                return TaskListHandle;
            }

            TaskListHandle = this.InternalFindChildWindowWithControlID(HostHandle, string.Empty, "AfxWndW", string.Empty, false, 109/*id*/,
                                                                      new CustomCheckHandle(this.ExistsChildWindow));
            if (WindowsAPI.IsWindowVisibleSetRedraw(TaskListHandle, SetRedrawWindow)
                && !(WindowIsHorizontalStrip(TaskListHandle)))
            {
                Location = ToDoBar2010Location.NormalToDoBar | ToDoBar2010Location.Appointments;
                return TaskListHandle;
            }



            IntPtr NetUINativeHWNDHostHandle = this.FindNetUINativeHWNDHost(HostHandle);
            if (WindowsAPI.IsWindowVisibleSetRedraw(NetUINativeHWNDHostHandle, SetRedrawWindow))
            {
                if (MinimizedToDoBar(NetUINativeHWNDHostHandle))
                {
                    Location = ToDoBar2010Location.MinimizedToDoBar;
                    return IntPtr.Zero;
                }
                Location = ToDoBar2010Location.NormalToDoBar | ToDoBar2010Location.NoWindowForSubclasing;
                return IntPtr.Zero;
            }
            
            // возможно окно не создано
            Location = ToDoBar2010Location.OffToDoBar;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Candidates are tried in a fixed order, and the first that qualifies wins. Location is
        /// assigned on every path. A handle is returned only for the TaskList and Appointments
        /// cases; every other outcome returns IntPtr.Zero and uses Location to say why.
        /// </summary>
        public IntPtr FindToDoBar2010(IntPtr HostHandle,IntPtr SetRedrawWindow,out ToDoBar2010Location Location)
        {            
            // Найдем окно с мало-мальски подходящими размерами

            IntPtr TaskListHandle = IntPtr.Zero;
             TaskListHandle = this.InternalFindChildWindowWithControlID(HostHandle, string.Empty, "SUPERGRID", string.Empty, false, 4709/*id*/);

            // A candidate qualifies only if IsWindowVisibleSetRedraw accepts it and it is taller
            // than a one-pixel strip. WindowIsHorizontalStrip throws for a handle that is not a
            // window, and the && evaluates it only after the first check succeeds.
            if (WindowsAPI.IsWindowVisibleSetRedraw(TaskListHandle,SetRedrawWindow)
                && !(WindowIsHorizontalStrip(TaskListHandle)))
            {
                Location = ToDoBar2010Location.NormalToDoBar | ToDoBar2010Location.TaskList;
                return TaskListHandle;
            }

            // The second candidate is the AfxWndW child with control ID 109, and it is accepted
            // only when ExistsChildWindow returns true for it.
            TaskListHandle = this.InternalFindChildWindowWithControlID(HostHandle, string.Empty, "AfxWndW", string.Empty, false, 109/*id*/,
                                                                      new CustomCheckHandle(this.ExistsChildWindow));
            if (WindowsAPI.IsWindowVisibleSetRedraw(TaskListHandle,SetRedrawWindow)
                && !(WindowIsHorizontalStrip(TaskListHandle)))
            {
                Location = ToDoBar2010Location.NormalToDoBar | ToDoBar2010Location.Appointments;
                return TaskListHandle;
            }



            // When neither pane qualifies, the visible NetUI host is classified by width. A width
            // from 10 to 34 means MinimizedToDoBar; any other width means NormalToDoBar |
            // NoWindowForSubclasing. Both cases return IntPtr.Zero.
            IntPtr NetUINativeHWNDHostHandle = this.FindNetUINativeHWNDHost(HostHandle);
            if (WindowsAPI.IsWindowVisibleSetRedraw(NetUINativeHWNDHostHandle,SetRedrawWindow))
            {
                if (MinimizedToDoBar(NetUINativeHWNDHostHandle))
                {
                    Location = ToDoBar2010Location.MinimizedToDoBar;
                    return IntPtr.Zero;
                }
                Location = ToDoBar2010Location.NormalToDoBar | ToDoBar2010Location.NoWindowForSubclasing;
                return IntPtr.Zero;
            }
            
            // возможно окно не создано
            Location = ToDoBar2010Location.OffToDoBar;
            return IntPtr.Zero;
        }

        /// <summary>
        /// The values are single bits: 1, 2, 4, 16, 32 and 64. The leading zeros are ordinary
        /// decimal literals in C#, so 0004 is 4. NormalToDoBar is combined with one detail flag,
        /// for example 1 | 32 = 33 for a task list. MinimizedToDoBar and OffToDoBar are set alone.
        /// </summary>
        [FlagsAttribute]
        internal enum ToDoBar2010Location : int
        {
            Unknown = 0000,
            NormalToDoBar = 0001,
            OffToDoBar = 0002,
            MinimizedToDoBar = 0004,
            NoWindowForSubclasing = 16,
            TaskList = 32,
            Appointments = 64
        }

        //^^^^ 2010 ^^^^///

 



        public static bool WindowIsHorizontalStrip(IntPtr windowHandle)
        {
            // A window height of at most one pixel counts as a strip. For example, Top 100 and
            // Bottom 101 give a height of 1, which returns true. A handle that is not a window
            // throws instead of returning false.
            if (WindowsAPI.IsWindow(windowHandle))
            {
                WindowsAPI.RECT rect = new WindowsAPI.RECT();
                WindowsAPI.GetWindowRect(windowHandle, out rect);
                return ((rect.Bottom - rect.Top) <= 1);
            }
            else
                throw new Exception("(WindowIsHorizontalStrip: Is Not Window");
        }

        public static bool MinimizedToDoBar(IntPtr windowHandle)
        {
            // An invisible window throws rather than returning false. For a visible window, the
            // width is tested against an inclusive range of 10 to 34: Left 0 and Right 24 give 24,
            // which returns true, while a width of 200 returns false.
            if (WindowsAPI.IsWindowVisible(windowHandle))
            {
                WindowsAPI.RECT rect = new WindowsAPI.RECT();
                WindowsAPI.GetWindowRect(windowHandle, out rect);
                
                return (10 <= (rect.Right-rect.Left) && (rect.Right-rect.Left) <= 34);
            }
            else
                throw new Exception("(MinimizedToDoBar: Is Not Window");
        }

    }
}
