using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Win32;

namespace FenveRa.Extensions
{
    /// <summary>
    /// Managed side of the mail host's region tracking: one OBDELIXIntOlExplorer per explorer
    /// window, holding the last position and window of each region.
    /// </summary>
    internal class OBDELIXIntOlIntercept : IDisposable
    {
        private List<OBDELIXIntOlExplorer> explorers = new List<OBDELIXIntOlExplorer>();

        /// <summary>
        /// Explorers whose window is gone are dropped before the region of explorerHandle is
        /// recorded.
        /// </summary>
        internal void UpdateParam(IntPtr explorerHandle, OBDELIXIntRegionType regionType, WindowsAPI.WINDOWPOS regionPos, IntPtr regionHandle)
        {
            for (int i = explorers.Count - 1; i >= 0; i--)
            {
                if (!WindowsAPI.IsWindow(explorers[i].Handle))
                {
                    explorers[i].Dispose();
                    explorers.RemoveAt(i);
                }
            }
            OBDELIXIntOlExplorer target = explorers.Find(explorer => explorer.Handle == explorerHandle);
            if (target == null)
            {
                target = new OBDELIXIntOlExplorer(explorerHandle);
                explorers.Add(target);
            }
            target.UpdateParam(regionType, regionPos, regionHandle);
        }

        public void Dispose()
        {
            foreach (OBDELIXIntOlExplorer explorer in explorers)
                explorer.Dispose();
            explorers.Clear();
        }
    }

    /// <summary>
    /// Spreadsheet main loop: while at least one handler is registered, a get-message hook lets the
    /// add-in forms preprocess their keys, which the host's loop does not do.
    /// </summary>
    internal class OBDELIXMainLoopIntercept : IDisposable
    {
        private int handlers;
        private OBDELIXGetMessageHook getMessageHook;

        internal OBDELIXMainLoopIntercept(int hostVersion)
        {
        }

        internal void RegisterMessageHandler(OBDELIXPeekMessageHandlerParam param)
        {
            handlers++;
            if (getMessageHook == null)
                getMessageHook = new OBDELIXGetMessageHook();
        }

        internal void UnegisterMessageHandler(OBDELIXPeekMessageHandlerParam param)
        {
            if (handlers > 0 && --handlers == 0)
                Dispose();
        }

        public void Dispose()
        {
            handlers = 0;
            if (getMessageHook != null)
            {
                getMessageHook.Dispose();
                getMessageHook = null;
            }
        }
    }

    /// <summary>
    /// Makes the service pane control creatable by its ProgID while CreateCTP runs: SetHook writes
    /// the per-user COM registration of ADXCTPControl, UnSetHook removes what SetHook wrote and
    /// leaves a registration that was already there.
    /// </summary>
    internal class ADXCTPIntercept : IDisposable
    {
        private string clsidKey;
        private string progIdKey;

        internal void SetHook()
        {
            Type tp = typeof(ADXCTPControl);
            string clsid = "{" + tp.GUID.ToString().ToUpper() + "}";
            Assembly assembly = tp.Assembly;
            string key = Utils.ServiceCTPPath + "\\" + clsid;
            if (!KeyExists(key))
            {
                using (RegistryKey inproc = Registry.CurrentUser.CreateSubKey(key + "\\InprocServer32"))
                {
                    inproc.SetValue(string.Empty, "mscoree.dll");
                    inproc.SetValue("Assembly", assembly.ToString());
                    inproc.SetValue("Class", tp.FullName);
                    inproc.SetValue("CodeBase", assembly.CodeBase);
                    inproc.SetValue("RuntimeVersion", assembly.ImageRuntimeVersion);
                    inproc.SetValue("ThreadingModel", "Both");
                }
                clsidKey = key;
            }
            key = @"Software\Classes\" + Utils.ServiceCTPProgID;
            if (!KeyExists(key))
            {
                using (RegistryKey progId = Registry.CurrentUser.CreateSubKey(key + "\\CLSID"))
                    progId.SetValue(string.Empty, clsid);
                progIdKey = key;
            }
        }

        internal void UnSetHook()
        {
            if (clsidKey != null)
            {
                Registry.CurrentUser.DeleteSubKeyTree(clsidKey, false);
                clsidKey = null;
            }
            if (progIdKey != null)
            {
                Registry.CurrentUser.DeleteSubKeyTree(progIdKey, false);
                progIdKey = null;
            }
        }

        private static bool KeyExists(string key)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key))
                return k != null;
        }

        public void Dispose()
        {
            UnSetHook();
        }
    }
}
