using System;
using FenveRa.Extensions;

namespace FenveRa
{
    /// <summary>
    /// Looks up one kind of host child window in a host window.
    /// </summary>
    internal abstract class FindWindowObject : IDisposable
    {
        public abstract IntPtr Find(IntPtr HostHandle, FindWindowCondition condition);

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// Picks the search for the host version; each version walks its own window tree.
    /// </summary>
    internal abstract class FindOutlookWindowObject : FindWindowObject
    {
        private OBDELIXHostVersion hostVersion;
        private bool socialConnectorAddinConnected;

        public FindOutlookWindowObject(OBDELIXHostVersion hostVersion, bool socialConnectorAddinConnected)
        {
            this.hostVersion = hostVersion;
            this.socialConnectorAddinConnected = socialConnectorAddinConnected;
        }

        public FindOutlookWindowObject(OBDELIXHostVersion hostVersion)
            : this(hostVersion, false)
        {
        }

        protected bool SocialConnectorAddinConnected
        {
            get { return socialConnectorAddinConnected; }
        }

        protected abstract IntPtr FindIn2000(IntPtr HostHandle, FindWindowCondition condition);
        protected abstract IntPtr FindIn2002(IntPtr HostHandle, FindWindowCondition condition);
        protected abstract IntPtr FindIn2003(IntPtr HostHandle, FindWindowCondition condition);
        protected abstract IntPtr FindIn2007(IntPtr HostHandle, FindWindowCondition condition);
        protected abstract IntPtr FindIn2010(IntPtr HostHandle, FindWindowCondition condition);
        protected abstract IntPtr FindIn2013(IntPtr HostHandle, FindWindowCondition condition);

        /// <summary>
        /// Versions after 2013 share the 2013 window tree.
        /// </summary>
        public override IntPtr Find(IntPtr HostHandle, FindWindowCondition condition)
        {
            switch (hostVersion)
            {
                case OBDELIXHostVersion.v2000: return FindIn2000(HostHandle, condition);
                case OBDELIXHostVersion.v2002: return FindIn2002(HostHandle, condition);
                case OBDELIXHostVersion.v2003: return FindIn2003(HostHandle, condition);
                case OBDELIXHostVersion.v2007: return FindIn2007(HostHandle, condition);
                case OBDELIXHostVersion.v2010: return FindIn2010(HostHandle, condition);
                case OBDELIXHostVersion.v2013: return FindIn2013(HostHandle, condition);
            }
            return hostVersion > OBDELIXHostVersion.v2013 ? FindIn2013(HostHandle, condition) : IntPtr.Zero;
        }

        internal IntPtr FindChildWindowV(IntPtr HWNDParent, string WindowName, string WindowClass, string ExcludeChildWindowClass, bool detail, bool visible)
        {
            return Utils.FindChildWindowV(HWNDParent, WindowName, WindowClass, ExcludeChildWindowClass, detail, visible);
        }

        /// <summary>
        /// Returns the first child that matches the name and class (an empty string matches any),
        /// has no child of ExcludeChildWindowClass and meets the condition. With detail set, the
        /// children's subtrees are searched too when no direct child matches.
        /// </summary>
        protected IntPtr InternalFindChildWindow(IntPtr HWNDParent, string WindowName, string WindowClass, string ExcludeChildWindowClass, bool detail, FindWindowCondition condition)
        {
            return FindChild(HWNDParent, WindowName, WindowClass, ExcludeChildWindowClass, detail, condition, -1, null);
        }

        protected IntPtr InternalFindChildWindowWithControlID(IntPtr HWNDParent, string WindowName, string WindowClass, string ExcludeChildWindowClass, bool detail, int controlID)
        {
            return FindChild(HWNDParent, WindowName, WindowClass, ExcludeChildWindowClass, detail, FindWindowCondition.AnyVisibleState, controlID, null);
        }

        protected IntPtr InternalFindChildWindowWithControlID(IntPtr HWNDParent, string WindowName, string WindowClass, string ExcludeChildWindowClass, bool detail, int controlID, CustomCheckHandle check)
        {
            return FindChild(HWNDParent, WindowName, WindowClass, ExcludeChildWindowClass, detail, FindWindowCondition.AnyVisibleState, controlID, check);
        }

        private IntPtr FindChild(IntPtr parent, string name, string className, string exclude, bool detail, FindWindowCondition condition, int controlID, CustomCheckHandle check)
        {
            if (parent == IntPtr.Zero)
                return IntPtr.Zero;
            for (IntPtr h = WindowsAPI.GetWindow(parent, WindowsAPI.GW_CHILD); h != IntPtr.Zero; h = WindowsAPI.GetWindow(h, WindowsAPI.GW_HWNDNEXT))
            {
                if (Matches(h, name, className, exclude, condition, controlID, check))
                    return h;
            }
            if (detail)
            {
                for (IntPtr h = WindowsAPI.GetWindow(parent, WindowsAPI.GW_CHILD); h != IntPtr.Zero; h = WindowsAPI.GetWindow(h, WindowsAPI.GW_HWNDNEXT))
                {
                    IntPtr found = FindChild(h, name, className, exclude, true, condition, controlID, check);
                    if (found != IntPtr.Zero)
                        return found;
                }
            }
            return IntPtr.Zero;
        }

        private bool Matches(IntPtr h, string name, string className, string exclude, FindWindowCondition condition, int controlID, CustomCheckHandle check)
        {
            if (!String.IsNullOrEmpty(className) && WindowsAPI.GetClassName(h) != className)
                return false;
            if (!String.IsNullOrEmpty(name) && WindowsAPI.GetWindowText(h) != name)
                return false;
            if (controlID >= 0 && (int)WindowsAPI.GetWindowLongCheckUnicode(h, (int)WindowsAPI.WindowLongFlags.ID) != controlID)
                return false;
            bool morePixel = HasCondition(condition, FindWindowCondition.WindowMustVisibleAndMorePixel);
            if ((morePixel || HasCondition(condition, FindWindowCondition.WindowMustVisible)) && !WindowsAPI.IsWindowVisible(h))
                return false;
            if (morePixel)
            {
                WindowsAPI.RECT rect;
                WindowsAPI.GetWindowRect(h, out rect);
                if (rect.Right - rect.Left <= 0 || rect.Bottom - rect.Top <= 0)
                    return false;
            }
            if (!String.IsNullOrEmpty(exclude) && FindChild(h, String.Empty, exclude, String.Empty, false, FindWindowCondition.AnyVisibleState, -1, null) != IntPtr.Zero)
                return false;
            return check == null || check(h);
        }

        private static bool HasCondition(FindWindowCondition condition, FindWindowCondition flag)
        {
            return flag != 0 && (condition & flag) == flag;
        }
    }
}
