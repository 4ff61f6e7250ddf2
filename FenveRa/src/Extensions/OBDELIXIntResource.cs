/*
 * Loads a native helper library that serves CTP and window-region painting requests, falling back
 * to managed code when the library's exports are not bound. The constructor finds or extracts the
 * library and binds five exports through GetProcAddress. Each Do* method calls the bound export if
 * there is one, and otherwise uses ADXCTPItems, OBDELIXMainLoopIntercept or OBDELIXIntOlIntercept,
 * each created on demand. An instance can publish itself in the COM running object table under a
 * fixed item moniker so that GetInstance can find it; Register and Unregister keep a count, and
 * the instance is disposed when that count returns to zero. LoadAssembly creates the instance in a
 * separate AppDomain, and Renewal keeps its remoting lease alive until disposal.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.Drawing.Design;
using System.Globalization;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using Microsoft.Win32;

namespace FenveRa.Extensions
{
    /// <summary>
    /// Class OBDELIXIntResource
    /// </summary>
    [ToolboxItem(false)]
    [ComVisible(false)]
    public class OBDELIXIntResource : Component, ISponsor
    {


        #region Private Varaiables

        /// <summary>
        /// private varaibles.
        /// </summary>
        private bool needFree = false;
        /// <summary>
        /// Number of Register calls not yet matched by Unregister. Unregister disposes the instance
        /// when this drops to exactly zero.
        /// </summary>
        private int counter = 0;
        /// <summary>
        /// Cookie returned by the running object table. Zero means not registered, which both
        /// Register and Dispose test.
        /// </summary>
        private int objectId;
        /// <summary>
        /// Item name of the moniker. GetInstance accepts any running entry whose display name ends
        /// with this text, ignoring case.
        /// </summary>
        private const string monikerName = "ipc://OBDELIXIterceptRemoteClass";
        private string moduleName = String.Empty;
        private IntPtr IntModule = IntPtr.Zero;
        /// <summary>
        /// Passed to IRunningObjectTable.Register so the table holds a strong reference, keeping
        /// this object alive until Dispose revokes it.
        /// </summary>
        private const int ROTFLAGS_REGISTRATIONKEEPSALIVE = 0x00000001;

        /// <summary>
        /// Window IDs, read with GetWindowLong, that DoUpdateOLExplorerParam uses to separate child
        /// windows that share the same window path.
        /// </summary>
        private const int SuperGridControlId = 4704;
        private const int TodoBarControlId = 4709;
        private const int NaviPaneControlId = 103;
        private const int TasksPaneControlId = 109;

        /// <summary>
        /// Lease extension, in seconds, that Renewal grants on each request while the instance is
        /// not disposed.
        /// </summary>
        internal const int LifeTimeSecound = 300; // 5分钟（5*60）
        /// <summary>
        /// Both intercepts are created on demand by DoUpdateOLExplorerParam and DoAdvancedCommand,
        /// and disposed in Dispose.
        /// </summary>
        private OBDELIXIntOlIntercept olIntercept = null;
        private OBDELIXMainLoopIntercept mainLoopIntercept = null;
        /// <summary>
        /// Created on demand by DoAddCTP or DoDeleteCTP. DoUpdateCTP uses it only if one of those
        /// ran first, and otherwise returns 1.
        /// </summary>
        private ADXCTPItems obdelixCTPItems = null;
        private bool disposed = false;
        #endregion

        #region 导入动态库中导出的方法。

        /// <summary>
        /// Each delegate field is bound in the constructor from the loaded library. Each stays null
        /// when loading is skipped or the library fails to load, which sends the matching Do*
        /// method to its managed path. The GetProcAddress imports marshal the returned address
        /// straight into the delegate type.
        /// </summary>
        internal IntUpdateOLExplorerParamProc IntUpdateExplorerParam = null;

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.FunctionPtr)]
        internal static extern IntUpdateOLExplorerParamProc GetUpdateProcAddress(IntPtr hModule, string procName);

        internal IntAddCTPProc IntAddCTP = null;

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.FunctionPtr)]
        internal static extern IntAddCTPProc GetAddCTPAddress(IntPtr hModule, string procName);

        internal IntDeleteCTPProc IntDeleteCTP = null;

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.FunctionPtr)]
        internal static extern IntDeleteCTPProc GetDeleteCTPAddress(IntPtr hModule, string procName);

        internal IntAdvancedCommandProc IntAdvancedCommand = null;

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.FunctionPtr)]
        internal static extern IntAdvancedCommandProc GetAdvancedCommandAddress(IntPtr hModule, string procName);

        internal IntUpdateCTPProc IntUpdateCTP = null;
        //UpdateCTP
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.FunctionPtr)]
        internal static extern IntUpdateCTPProc GetUpdateCTPAddress(IntPtr hModule, string procName);

        #endregion

        #region Method
        /// <summary>
        /// Initializes a new instance of the <see cref="OBDELIXIntResource"/> class.
        /// </summary>
        public OBDELIXIntResource()
            : base()
        {
            // A global atom with this name serves as a one-shot signal. The first instance to find
            // it sets StartIntResourceNET and deletes the atom.
            ushort atom = WindowsAPI.FindAtom(Utils.StartIntResourceNETAtomName);

            if (atom > 0)
            {
                RegistrySettings.StartIntResourceNET = true;
                WindowsAPI.DeleteAtom(atom);
            }

            // When StartIntResourceNET is set, no library is loaded, every delegate stays null,
            // and needFree stays false.
            if (!RegistrySettings.StartIntResourceNET)
            {
                needFree = false;
                Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                // Prefers the path of a copy already loaded in the process. Otherwise it looks
                // beside this assembly, using its CodeBase URI converted to a local path.
                IntPtr handle = WindowsAPI.GetModuleHandle(Utils.ObdelixResourceLib);
                if (handle != IntPtr.Zero)
                {
                    moduleName = WindowsAPI.GetModuleFileName(handle);
                }
                else
                {
                    Uri uriAssemblyPath = new Uri(assembly.CodeBase);
                    moduleName = Path.GetDirectoryName(uriAssemblyPath.LocalPath) + Path.DirectorySeparatorChar + Utils.ObdelixResourceLib;
                }

                // If that file is missing, the temp folder is used instead. An old copy there is
                // deleted first, ignoring failures such as a locked file. If the copy still exists
                // after the delete attempt, it is loaded as it is rather than rewritten.
                if (!File.Exists(moduleName))
                {
                    moduleName = WindowsAPI.GetTempPath() + Utils.ObdelixResourceLib;

                    if (File.Exists(moduleName))
                    {
                        try
                        {
                            File.Delete(moduleName);
                        }
                        catch
                        {
                        }
                    }

                    if (!File.Exists(moduleName))
                    {
                        // The resource name is the resource path, a dot, and the library file
                        // name. A null stream means nothing is written, so LoadLibrary below
                        // returns zero and the delegates stay null.
                        Stream Res = assembly.GetManifestResourceStream(Utils.GetResourcePath() + "." + Utils.ObdelixResourceLib);
                        if (Res != null)
                        {
                            FileStream DestFile = File.Open(moduleName, FileMode.Create);
                            byte[] bytBuffer = new byte[1024];
                            int bytesRead = 0;
                            Res.Seek(0, SeekOrigin.Begin);

                            // Copies until the stream position reaches its length, writing exactly
                            // the number of bytes each Read returned.
                            while (Res.Position < Res.Length)
                            {
                                bytesRead = Res.Read(bytBuffer, 0, 10);
                                DestFile.Write(bytBuffer, 0, bytesRead);
                            }
                            DestFile.Close();
                            Res.Close();
                        }
                    }
                }

                // needFree is set even when LoadLibrary returns zero. Dispose also checks
                // IntModule, so nothing is freed in that case.
                IntModule = WindowsAPI.LoadLibrary(moduleName);
                needFree = true;
                if (IntModule != IntPtr.Zero)
                {
                    // Exports are looked up by their exact ANSI names. A name that doesn't match
                    // leaves that one delegate unbound.
                    IntUpdateExplorerParam = GetUpdateProcAddress(IntModule, "UpdateOLExplorerParam");
                    IntAddCTP = GetAddCTPAddress(IntModule, "AddCTP");
                    IntDeleteCTP = GetDeleteCTPAddress(IntModule, "DeleteCTP");
                    IntUpdateCTP = GetUpdateCTPAddress(IntModule, "UpdateCTP");
                    IntAdvancedCommand = GetAdvancedCommandAddress(IntModule, "AdvancedCommand");
                }
            }
        }

        /// <summary>
        /// Writes per-user COM registration for ADXCTPControl under Utils.ServiceCTPPath. The key
        /// is the type GUID in upper case inside braces, with an InprocServer32 subkey that points
        /// at mscoree.dll and records this assembly's name, class, code base, runtime version and
        /// threading model.
        /// </summary>
        private void RegisterCTPControl()
        {

            Type tp = typeof(ADXCTPControl);
            RegistryKey regKeyModule = Registry.CurrentUser.CreateSubKey(Utils.ServiceCTPPath, RegistryKeyPermissionCheck.ReadWriteSubTree);

            if (regKeyModule != null)
            {
                RegistryKey regKey = regKeyModule.CreateSubKey("{" + tp.GUID.ToString().ToUpper() + "}", RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (regKey != null)
                {
                    RegistryKey regInproc = regKey.CreateSubKey("InprocServer32");

                    if (regInproc != null)
                    {
                        Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                        regInproc.SetValue(string.Empty, "mscoree.dll", RegistryValueKind.String);
                        regInproc.SetValue("Assembly", assembly.ToString(), RegistryValueKind.String);
                        regInproc.SetValue("Class", tp.FullName, RegistryValueKind.String);
                        regInproc.SetValue("CodeBase", assembly.CodeBase, RegistryValueKind.String);
                        regInproc.SetValue("RuntimeVersion", assembly.ImageRuntimeVersion, RegistryValueKind.String);
                        regInproc.SetValue("ThreadingModel", "Both", RegistryValueKind.String);

                        // A version-named subkey repeats the assembly, class, code base and
                        // runtime values, without the server DLL and threading model.
                        RegistryKey regUnity = regInproc.CreateSubKey("1.0.0.0");

                        if (regUnity != null)
                        {
                            regUnity.SetValue("Assembly", assembly.ToString(), RegistryValueKind.String);
                            regUnity.SetValue("Class", tp.FullName, RegistryValueKind.String);
                            regUnity.SetValue("CodeBase", assembly.CodeBase, RegistryValueKind.String);
                            regUnity.SetValue("RuntimeVersion", assembly.ImageRuntimeVersion, RegistryValueKind.String);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// UnRegisters the CTP control.
        /// </summary>
        private void UnRegisterCTPControl()
        {
            // Removes the whole subtree that RegisterCTPControl wrote, including every CTP GUID
            // key under it.
            Registry.CurrentUser.DeleteSubKeyTree(Utils.ServiceCTPPath);
        }

        protected override void Dispose(bool disposing)
        {
            // The flag makes cleanup run once, so later calls only reach base.Dispose. Renewal
            // also reads it to stop extending the lease.
            if (!this.disposed)
            {
                this.disposed = true;

                // Revokes the running object table entry made by Register, which drops the table's
                // keep-alive reference.
                if (this.objectId != 0)
                {
                    IRunningObjectTable running;
                    if (WindowsAPI.GetRunningObjectTable(0, out running) == 0)
                    {
                        running.Revoke(this.objectId);
                    }
                }

                // The library is freed only if this instance loaded it. The temp copy is then
                // deleted whichever location was loaded, and a failed delete is ignored.
                if (needFree && IntModule != IntPtr.Zero)
                {
                    WindowsAPI.FreeLibrary(IntModule);
                    IntModule = IntPtr.Zero;

                    string path = WindowsAPI.GetTempPath() + Utils.ObdelixResourceLib;

                    if (File.Exists(path))
                    {
                        try
                        {
                            File.Delete(path);
                        }
                        catch
                        {
                        }
                    }
                }

                if (this.olIntercept != null)
                {
                    this.olIntercept.Dispose();
                    this.olIntercept = null;
                }

                if (this.mainLoopIntercept != null)
                {
                    this.mainLoopIntercept.Dispose();
                    this.mainLoopIntercept = null;
                }
            }
            base.Dispose(disposing);
        }

        // ISponsor Member
        public TimeSpan Renewal(ILease lease)
        {
            // Returning zero after disposal stops lease extension, so remoting can release the
            // object.
            if (!this.disposed)
            {
                return TimeSpan.FromSeconds(LifeTimeSecound);
            }
            else
            {
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns></returns>
        public static OBDELIXIntResource GetInstance()
        {
            IntPtr fetched = IntPtr.Zero;
            IBindCtx context = null;
            IEnumMoniker enumerator = null;
            IRunningObjectTable table = null;
            IMoniker[] monikers = new IMoniker[1];

            // Walks every running object table entry, creating a bind context per moniker, and
            // returns the first object whose display name ends with monikerName. Entries whose
            // name can't be read are skipped. The result is null when nothing matches or the
            // matched object is not of this type.
            WindowsAPI.GetRunningObjectTable(0, out table);
            table.EnumRunning(out enumerator);
            enumerator.Reset();
            string str;
            object objOBDELIXIntResource;
            OBDELIXIntResource FIntResource = null;

            while (enumerator.Next(1, monikers, fetched) == 0)
            {
                WindowsAPI.CreateBindCtx(0, out context);

                try
                {
                    monikers[0].GetDisplayName(context, null, out str);
                }
                catch (Exception)
                {
                    continue;
                }

                if (str.EndsWith(monikerName, true, CultureInfo.InvariantCulture))
                {
                    table.GetObject(monikers[0], out objOBDELIXIntResource);
                    FIntResource = objOBDELIXIntResource as OBDELIXIntResource;
                    break;
                }
            }

            return FIntResource;
        }

        /// <summary>
        /// Registers this instance.
        /// </summary>
        /// <returns></returns>
        public Exception Register()
        {
            try
            {
                // The count rises on every call, but the object enters the table only on the first
                // successful registration. Exceptions are wrapped and returned instead of thrown,
                // and null means success.
                this.counter++;
                if (this.objectId == 0)
                {
                    IMoniker moniker = null;
                    IRunningObjectTable running = null;

                    if (WindowsAPI.CreateItemMoniker("!", monikerName, out moniker) == 0 &&
                        WindowsAPI.GetRunningObjectTable(0, out running) == 0)
                    {
                        this.objectId = running.Register(ROTFLAGS_REGISTRATIONKEEPSALIVE, this, moniker);
                    }
                }
            }
            catch (Exception ex)
            {
                return new Exception(ex.Message, ex);
            }
            return null;
        }

        /// <summary>
        /// Unregisters this instance.
        /// </summary>
        public void Unregister()
        {
            // Each call lowers the count, and only the call that brings it to exactly zero
            // disposes the instance.
            if ((--this.counter) == 0)
            {
                this.Dispose();
            }
        }

        /// <summary>
        /// Loads the assembly.
        /// </summary>
        /// <param name="newDomain">The new domain.</param>
        /// <returns></returns>
        public static OBDELIXIntResource LoadAssembly(out AppDomain newDomain)
        {
            // Creates a new AppDomain whose base directory is this assembly's folder and which has
            // unrestricted permissions. It then instantiates this type there from the assembly
            // path and unwraps it to a proxy. The AssemblyResolve handler is attached to the
            // current domain only during this work and is removed in finally, even when an
            // exception is thrown.
            OBDELIXIntResource FIntResource = null;
            AppDomain appDomain = null;
            string sRemoteClassDomainName = "OBDELIXExtentions";


            try
            {
                Assembly asm = Assembly.GetAssembly(typeof(OBDELIXIntResource));
                string sPrivateBinPath = Path.GetDirectoryName(asm.Location);
                AppDomainSetup info;
                info = new AppDomainSetup();
                info.ApplicationBase = sPrivateBinPath;
                appDomain = AppDomain.CurrentDomain;
                appDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveEventHandler);

                PermissionSet permissionSet = new PermissionSet(PermissionState.Unrestricted);

                newDomain = AppDomain.CreateDomain(sRemoteClassDomainName, null, info, permissionSet, null);
                if (newDomain == null)
                {
                    throw new ApplicationException("Unable to create AppDomain for the RemoteClass Output.");
                }

                FIntResource = newDomain.CreateInstanceFromAndUnwrap(asm.Location, typeof(OBDELIXIntResource).FullName) as OBDELIXIntResource;

                if (FIntResource == null)
                {
                    throw new ApplicationException("Unable to create proxy for the RemoteClass class.");
                }
            }
            finally
            {
                if( appDomain != null )
                    appDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);
            }
            return FIntResource;
        }

        /// <summary>
        /// Assemblies the resolve event handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.ResolveEventArgs"/> instance containing the event data.</param>
        /// <returns></returns>
        public static Assembly AssemblyResolveEventHandler(object sender, ResolveEventArgs args)
        {
            // Returns this assembly for every resolve request, whatever name was asked for.
            return typeof(OBDELIXIntResource).Assembly;   // 使外观类得到对象实例的同时也对所在的程序集。
        }

        /// <summary>
        /// Processes the <see cref="P:CTPServer.UpdateCTP"/> method in custom task pane server.
        /// </summary>
        /// <param name="CTPParentWindow"> The custom task pane parent window.</param>
        /// <param name="pCTPParam">A pointer to a <see cref="T:CTPServer.CTPParams"/> structure that contains custom task pane settings. </param>
        /// <returns>An HRESULT.</returns>
        internal int DoUpdateCTP(object CTPParentWindow, IntPtr pCTPParam)
        {
            // The native export receives the raw parameter pointer, while the managed path first
            // marshals it into ADXCTPParams.
            if (IntUpdateCTP != null)
                return IntUpdateCTP(CTPParentWindow, pCTPParam);

            if (obdelixCTPItems != null)
            {

                ADXCTPParams CTPParam = (ADXCTPParams)Marshal.PtrToStructure(pCTPParam, typeof(ADXCTPParams));
                return obdelixCTPItems.UpdateCTP(CTPParentWindow, CTPParam);
            }
            return 1;
        }

        /// <summary>
        /// Uses the native export first. Otherwise ADXCTPItems is created on demand, so a delete
        /// before any add still reaches a managed list.
        /// </summary>
        internal int DoDeleteCTP(int position, object CTPParentWindow)
        {
            if (IntDeleteCTP != null)
                return IntDeleteCTP(position, CTPParentWindow);
            // The native export takes the dock position as an int; the managed path casts it to
            // ObdelixDockPosition.
            if (obdelixCTPItems == null)
                obdelixCTPItems = new ADXCTPItems();
            return obdelixCTPItems.DeleteCTP((ObdelixDockPosition)position, CTPParentWindow);
        }

        /// <summary>
        /// Native export first; otherwise ADXCTPItems is created on demand, so an add always has a
        /// list to go into.
        /// </summary>
        internal int DoAddCTP(object CTPFactory, object CTPParentWindow, IntPtr pCTPParam)
        {
            if (IntAddCTP != null)
            {
                return IntAddCTP(CTPFactory, CTPParentWindow, pCTPParam);

            }

            if (this.obdelixCTPItems == null)
                this.obdelixCTPItems = new ADXCTPItems();

            ADXCTPParams CTPParam = (ADXCTPParams)Marshal.PtrToStructure(pCTPParam, typeof(ADXCTPParams));

            return this.obdelixCTPItems.AddCTP(CTPFactory, CTPParentWindow, CTPParam);
        }

        /// <summary>
        /// With the native export bound, the command is passed as a uint along with the unchanged
        /// pointer. The managed path always marshals pcParam as OBDELIXPeekMessageHandlerParam,
        /// whatever the command, and returns 0.
        /// </summary>
        internal int DoAdvancedCommand(OBDELIXAdvCommand cfunc, IntPtr pcParam)
        {
            int ret = 0;

            //调用库。
            if (IntAdvancedCommand != null)
                return IntAdvancedCommand((uint)cfunc, pcParam);

            OBDELIXPeekMessageHandlerParam IntParam = (OBDELIXPeekMessageHandlerParam)Marshal.PtrToStructure(pcParam, typeof(OBDELIXPeekMessageHandlerParam));
            switch (cfunc)
            {
                case OBDELIXAdvCommand.RegisterMainLoopHandler:
                    {
                        // The intercept is created once, on the first register whose host type is
                        // the one case that builds it. The other listed host types leave it null,
                        // so their handlers are not registered. Later registers reuse the same
                        // intercept even if the host type or version differs.
                        if (mainLoopIntercept == null)
                        {
                            switch ((OBDELIXHostType)IntParam.hostType)
                            {
                                case OBDELIXHostType.Excel:
                                    mainLoopIntercept = new OBDELIXMainLoopIntercept(IntParam.hostVersion);
                                    break;
                                case OBDELIXHostType.Word:
                                    break;
                                case OBDELIXHostType.Outlook:
                                    break;
                            }

                        }
                        if (mainLoopIntercept != null)
                            mainLoopIntercept.RegisterMessageHandler(IntParam);
                    }
                    break;
                case OBDELIXAdvCommand.UnregisterMainLoopHandler:
                    {
                        if (mainLoopIntercept != null)
                            mainLoopIntercept.UnegisterMessageHandler(IntParam);
                    }
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Processes the <see cref="P:CTPServer.UpdateOLExplorerParam"/> method in custom task pane server.
        /// </summary>
        /// <param name="ARegionHandle">A pointer to the window handle.</param>
        /// <param name="ARegionPosPtr">A pointer to a <see cref="T:CTPServer.WindowPos"/> structure.</param>
        internal void DoUpdateOLExplorerParam(IntPtr ARegionHandle, IntPtr ARegionPosPtr)
        {
            // The position is marshalled before checking the export because both paths need it as
            // a value.
            WindowsAPI.WINDOWPOS ARegionPos = (WindowsAPI.WINDOWPOS)Marshal.PtrToStructure(ARegionPosPtr, typeof(WindowsAPI.WINDOWPOS));

            IntPtr AHandle = ARegionHandle;
            int controlId = 0;

            if (IntUpdateExplorerParam != null)
            {
                IntUpdateExplorerParam(AHandle, ARegionPos);
                return;
            }

            OBDELIXIntRegionType regionType = OBDELIXIntRegionType.Unknown;
            string sObject = Utils.GetWindowPath(IntPtr.Zero, AHandle);
            if (sObject == "rctrl_renwnd32\\SUPERGRID")
            {
                controlId = (int)WindowsAPI.GetWindowLongCheckUnicode(AHandle, (int)WindowsAPI.WindowLongFlags.ID);
                if (controlId == SuperGridControlId)
                {
                    regionType = OBDELIXIntRegionType.Supergrid;
                }
                else if (controlId == TodoBarControlId)
                {
                    regionType = OBDELIXIntRegionType.TodoBar;
                }
            }
            else if (sObject == "rctrl_renwnd32\\NetUINativeHWNDHost")
            {
                if ((int)WindowsAPI.GetWindowLongCheckUnicode(AHandle, (int)WindowsAPI.WindowLongFlags.ID) == NaviPaneControlId)
                {
                    regionType = OBDELIXIntRegionType.NavigationPane;
                }

            }
            else if (sObject == "rctrl_renwnd32\\rctrl_renwnd32")
            {
                if ((int)WindowsAPI.GetWindowLongCheckUnicode(AHandle, (int)WindowsAPI.WindowLongFlags.ID) == TasksPaneControlId)
                {
                    regionType = OBDELIXIntRegionType.TaskView;
                }
            }
            else if (sObject == "rctrl_renwnd32\\rctrl_renwnd32\\AfxWndW")
            {
                regionType = OBDELIXIntRegionType.ReadingPane;
            }
            else if (sObject == "rctrl_renwnd32\\AfxWndW")
            {
                if ((int)WindowsAPI.GetWindowLongCheckUnicode(AHandle, (int)WindowsAPI.WindowLongFlags.ID) == TasksPaneControlId)
                {
                    // The first matching child class, checked in this order, decides the type. No
                    // match leaves the region Unknown.
                    if (Utils.FindAnyChildWindow(AHandle, "", "AfxWndW", false) != IntPtr.Zero)
                        regionType = OBDELIXIntRegionType.TodoBar;
                    else if (Utils.FindAnyChildWindow(AHandle, "", "SysListView32", false) != IntPtr.Zero)
                        regionType = OBDELIXIntRegionType.Notes;
                    else if (Utils.FindAnyChildWindow(AHandle, "", "NUIScrollbar", false) != IntPtr.Zero)
                        regionType = OBDELIXIntRegionType.Journal;
                }
            }
            else if (sObject == "rctrl_renwnd32\\Shell Embedding")
            {
                regionType = OBDELIXIntRegionType.WebView;
            }

            // Created even for an Unknown region, so the first call always sets it up.
            if (this.olIntercept == null)
                this.olIntercept = new OBDELIXIntOlIntercept();

            if (regionType != OBDELIXIntRegionType.Unknown)
            {
                // Climbs GetParent until it reaches the desktop or zero, keeping the last ancestor
                // below the desktop as the top-level window. A window with no parent leaves parent
                // at zero, and the update is dropped.
                IntPtr parent = IntPtr.Zero;
                IntPtr ancestor = WindowsAPI.GetParent(AHandle);

                while (ancestor != WindowsAPI.GetDesktopWindow() && ancestor != IntPtr.Zero)
                {
                    parent = ancestor;
                    ancestor = WindowsAPI.GetParent(parent);
                }

                if (parent != IntPtr.Zero)
                {
                    this.olIntercept.UpdateParam(parent, regionType, ARegionPos, AHandle);
                }
            }
        }

        #endregion
    }
}
