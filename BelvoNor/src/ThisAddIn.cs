/*
 * Hosts the Outlook COM add-in: it registers itself, starts when Outlook connects, and routes
 * Outlook object-model events into the in-memory ZoominModel. OnConnection wraps the Outlook
 * application and runs ExecuteStartup. That starts logging, creates a WPF application if needed,
 * and installs a dispatcher synchronization context on the connecting thread, which becomes the
 * add-in thread. ZoominStartup is then posted to run later; it starts the forms manager and
 * OomApplication. Events from the object-model layer reach HandleOomEvent, and EventDispatcher
 * sends each event type to a handler that updates accounts, stacks, mails, explorers or folders,
 * or feeds evaluation requests to a summarization queue kept per account. Work either goes to the
 * thread pool through QueueWorkItem or back to the add-in thread through immediate or delayed
 * posts. OnDisconnection cancels pending delayed posts and stops licensing, the queues, analytics
 * and logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.ServiceModel;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Threading;
using System.Reflection;
using System.Globalization;

using SRCS = BelvoNor.Properties.Resources;
using Microsoft.Win32;
using NetOffice.OutlookApi;

namespace BelvoNor
{
  using Model;
  using Oom;
  using Bratatra.Core.Log;
  using Helpers;
  using BusinessMail = Vallenex.Business.Mail;
  using Vallenex.Core.Common.Helper;
  using Bratatra.Core.Helper;
  using System.Security.Cryptography;
  using ZoominDebug;
  using Controls.Ribbon;
  using NetOffice.OfficeApi;
  using NetOffice.Tools;
  using BelvoNor.Controls.Ribbon.Debug;
  using BelvoNor.Views;
  using Bratatra.Core.Analytics;
  using Vallenex.Core.Analytics;
  using Vallenex.Core.Common.Model;
  using Bratatra.Framework.Core.Log.Interface;
  using FenveRa;

  /// <summary>
  /// ProgId must match _progId, which names the Outlook add-in registry key.
  /// </summary>
  [ProgId("BelvoNor.Addin")]
  [Guid("BF678F07-F59C-4C26-8FF1-3D4AA7C3E905")]
  [COMAddin("Zoomin", "ZoominDescription", 3)]   //NetOffice COMAddin attribute
  [CustomUI("Controls\\Ribbon\\OutlookRibbon.xml")]// NetOffice custom UI attribute
  [ComVisible(true)]
  public class ThisAddIn : NetOffice.OutlookApi.Tools.COMAddin, NetOffice.Tools.IDTExtensibility2, NetOffice.OfficeApi.IRibbonExtensibility, NetOffice.OfficeApi.ICustomTaskPaneConsumer
  {
    /// <summary>
    /// One summarization queue per model account. GetSummarizationQueue creates an entry the first
    /// time an account needs one, and ThisAddIn_Shutdown calls Exit on every entry. The dictionary
    /// is read and written without a lock.
    /// </summary>
    private Dictionary<ZoominAccount, Helpers.SummarizationQueue> _summarization = 
      new Dictionary<ZoominAccount, Helpers.SummarizationQueue>();

    /// <summary>
    /// The log listener created by StartLogEngine and cleared by StopLogEngine.
    /// </summary>
    private OutputVLogListener _outputlog;
    /// <summary>
    /// The custom task pane factory Outlook passes to CTPFactoryAvailable, kept here and also
    /// handed to CTPFactoryGettingTaskPane.
    /// </summary>
    private object _ctpFactory;
    /// <summary>
    /// Assigned in ZoominStartup from FenveRaManager.CurrentInstance, and finalized during
    /// shutdown.
    /// </summary>
    public FenveRaManager FormsManager;
    /// <summary>
    /// Static, so it outlives any one instance. OnConnection creates it only when it is null, and
    /// ExecuteShutdown disposes it and sets it back to null.
    /// </summary>
    private static NetOffice.OutlookApi.Application _outlookApplication;
    /// <summary>
    /// Captured in ThisAddIn_Startup on the thread that received OnConnection. AddinThreadPost and
    /// AddinThreadSend marshal through it, and BackgroundWork is built with it.
    /// </summary>
    private SynchronizationContext _scntx;
    /// <summary>
    /// Managed id of the startup thread, used by IsAddinThread.
    /// </summary>
    private int _threadid;
    private Model.ZoominModel _model;
    private OomApplication _app;
    private OomEventDispatcher _evtdisp;
    private BackgroundWork _backgroundWork;
    private Controls.Ribbon.OutlookRibbon _ribbon;
    private RemoteConfigUpdater _remoteConfigUpdater;
    private LicenseChecker _licenseChecker;
    private LicenseTaskFactory _licenseTaskFactory;
    /// <summary>
    /// Set by PushFirstEncounterNotification, so HandleOomStackNeededEvent pushes the stack
    /// detection notification only the first time.
    /// </summary>
    private bool _firstEncounterPushed;
    /// <summary>
    /// Counter passed as the batch number to OomMailItem.SummarizeBatch. It is incremented inside
    /// each queued work item, so a batch gets its number when it runs, not when it is queued.
    /// </summary>
    private static int _sumbatchnumber;
    /// <summary>
    /// Running total of loaded mails across every HandleOomMailLoadedEvent call. It is used only in
    /// log lines.
    /// </summary>
    private int totalMailLoaded;
    /// <summary>
    /// Read and incremented by AssignExplorerInstanceNumber. The first caller gets 0, the next gets
    /// 1, and so on.
    /// </summary>
    private int _explorerInstance;
    /// <summary>
    /// Store id of the active account, cached by the first GetItemFromId call that finds an active
    /// OOM account. It is not refreshed after that.
    /// </summary>
    private string defaultStoreId;
    /// <summary>
    /// The aggregated engine installed as AnalyticsEngine.Current by StartAnalyticsEngine.
    /// StopAnalyticsEngine stops and clears it.
    /// </summary>
    private AggregatedAnalyticsEngine _analyticsaggr;
    private AnalyticsVLogListener _analyticslog;

    public ThisAddIn() { }

    #region Startup and Shutdown

    /// <summary>
    /// Called from ExecuteStartup on the add-in thread. The order matters: logging starts first so
    /// every later step can log, and the synchronization context is installed last on this same
    /// thread.
    /// </summary>
    private void ThisAddIn_Startup(object sender, EventArgs e)
    {
      StartLogEngine();
      LogManager.Log(LogSeverityType.Info, "ThisAddIn_Startup");

      // An optional settings override for the runtime mode. When the setting has no value, the
      // existing mode is left as it is.
      var runtimeModeOverride = ZoominSettings.RuntimeModeOverride;
      if (runtimeModeOverride.HasValue)
        Bratatra.Core.Runtime.ModeOverride = runtimeModeOverride;

      // Logs every assembly already loaded and hooks later loads and unhandled exceptions.
      InitializeAppDomain(AppDomain.CurrentDomain);

      // Outlook does not host WPF, so a WPF Application is created here for resources and windows.
      // ShutdownMode.OnExplicitShutdown stops it from shutting down when the add-in's own windows
      // close.
      if (System.Windows.Application.Current == null)
      {
        System.Windows.Application wpfApplication = new System.Windows.Application();
        wpfApplication.ShutdownMode = ShutdownMode.OnExplicitShutdown;
      }

      // The dispatcher context must be created on this thread, because posts through it have to
      // run on the Outlook UI thread.
      _scntx = CreateModelSyncContext();
      _threadid = Thread.CurrentThread.ManagedThreadId;
    }

    private void ThisAddIn_Shutdown(object sender, EventArgs e)
    {
      LogManager.Log(LogSeverityType.Info, "ThisAddIn_Shutdown");

      // Pending delayed posts are flagged first so none of them runs work against objects that the
      // steps below stop.
      CancelAllPosts();

      // The licence objects exist only once an account was selected.
      if (_licenseChecker != null)
      {
        _licenseChecker.Stop();
        _remoteConfigUpdater.Stop();
        _licenseTaskFactory.Dispose();
      }

      // Tells every per-account summarization queue created by GetSummarizationQueue to exit.
      foreach (var kvp in _summarization)
        kvp.Value.Exit();

      // FormsManager is only set once ZoominStartup has run. Any exception here is swallowed by
      // ExecuteShutdown.
      FormsManager.Finalize(this);

      // Analytics is stopped before logging, so the analytics log listener is detached while the
      // log engine is still running.
      StopAnalyticsEngine();
      StopLogEngine();
    }

    private void StartLogEngine()
    {
      // The VLog switch is set before InitLogManagerOptions reads the rest of the settings.
      LogManagerOptions.UseVLogSystem = true;
      ZoominSettings.InitLogManagerOptions();

      _outputlog = new OutputVLogListener(false, false);
      _outputlog.Formatter = ZoominSettings.CreateOutputLogFormatter();
      // A log file is attached only when the options ask for file logging; otherwise the listener
      // writes without a StreamWriter.
      if (LogManagerOptions.LogToFile)
        _outputlog.StreamWriter = LogManagerOptions.CreateLogFile();
      _outputlog.StartListening();

      if (ZoominSettings.ShowLogViewer)
        LogViewWindow.CreateLogViewer();
    }

    private void StopLogEngine()
    {
      if (_outputlog != null)
      {
        _outputlog.StopListening();
        _outputlog = null;
      }
    }

    private void InitializeAppDomain(AppDomain appd)
    {
      appd.IsDefaultAppDomain();

      // Already loaded assemblies are logged here, and the AssemblyLoad hook below logs those
      // loaded later. Together they cover assemblies loaded both before and after this call.
      foreach (Assembly assm in appd.GetAssemblies())
        LogAssemblyInfo(assm);

      appd.AssemblyLoad += AppDomainAssemblyLoad;
      appd.UnhandledException += AppDomainUnhandledException;
    }

    /// <summary>
    /// Only logs. The ExceptionObject may not derive from Exception, and in that case only its type
    /// name is logged.
    /// </summary>
    private void AppDomainUnhandledException(object sender, UnhandledExceptionEventArgs args)
    {
      Exception ex = args.ExceptionObject as Exception;
      if (ex == null)
      {
        VLog.Error(typeof(UnhandledException), "***** UNHANDLED EXCEPTION DETECTED ({0}) *****", args.ExceptionObject.GetType().Name);
        return;
      }

      VLog.Error(typeof(UnhandledException), ex, "***** EXCEPTION *****");
    }

    private void AppDomainAssemblyLoad(object sender, AssemblyLoadEventArgs args)
    {
      LogAssemblyInfo(args.LoadedAssembly);
    }

    private void LogAssemblyInfo(Assembly assm)
    {
      if (assm == null)
        return;

      // Dynamic assemblies have no file location, and reading Location on them throws, so a
      // placeholder is logged instead.
      string location = assm.IsDynamic ? "(dynamic)" : assm.Location;
      VLog.Info(typeof(AssemblyLog), "Loaded assembly: {0} from {1}", assm.FullName, location);
    }

    #endregion

    #region Registry functions

    //Required string values for registring the addin
    static readonly string _addinOfficeRegistryKey = @"Software\Microsoft\Office\Outlook\AddIns\";
    /// <summary>
    /// Appended to _addinOfficeRegistryKey to form the per-user key
    /// HKCU\Software\Microsoft\Office\Outlook\AddIns\BelvoNor.Addin that Outlook reads.
    /// </summary>
    static readonly string _progId = "BelvoNor.Addin";
    static readonly string _addinFriendlyName = "Zoomin Mail Outlook Addin";
    static readonly string _addinDescription = "Zoomin Mail Outlook Addin";

    #region COM Registration and Unregistration

    // Register and Unregister routines are in ThisAddIn.cs for clarity and readability.

    /// <summary>
    /// Register Add-In
    /// </summary>
    /// <param name="type">Add-In type</param>
    [ComRegisterFunction]
    public static void RegisterFunction(Type type)
    {
      // Errors are not rethrown. They are shown in a message box, so registration reports failure
      // to the user instead of to the calling tool.
      try
      {
        Assembly asmbly = Assembly.GetAssembly(typeof(ThisAddIn));

        // Adds the HKCR\\CLSID\\{GUID}\InprocServer32\\1.0.0.0 key which points to our location of the DLL
        RegistryKey regkey;
        // The key name is the type GUID in upper case inside braces, under CLSID. CreateSubKey
        // opens the key if it already exists. The same CodeBase is written under both the
        // versioned and the unversioned InprocServer32 keys.
        regkey = Registry.ClassesRoot.CreateSubKey("CLSID\\{" + type.GUID.ToString().ToUpper() + "}\\InprocServer32\\1.0.0.0");
        regkey.SetValue("CodeBase", asmbly.CodeBase);
        regkey.Close();


        // Adds the HKCR\\CLSID\\{GUID}\InprocServer32 key which points to our location of the DLL
        regkey = Registry.ClassesRoot.CreateSubKey("CLSID\\{" + type.GUID.ToString().ToUpper() + "}\\InprocServer32");
        regkey.SetValue("CodeBase", asmbly.CodeBase);
        regkey.Close();

        //This should make it easier for Outlook's use of the .NET framework
        regkey = Registry.ClassesRoot.CreateSubKey("Interface\\{000C0601-0000-0000-C000-000000000046}");
        // GetValue with an empty name reads the key's default value. It is written only when
        // missing, so an existing value is never overwritten.
        string strValue = regkey.GetValue("") as string;
        if (strValue == null)
        {
          regkey.SetValue("", "Office .NET Framework Lockback Bypass Key");
        }
        regkey.Close();

        //Adds Programmable subkey indicating managed code
        Registry.ClassesRoot.CreateSubKey("CLSID\\{" + type.GUID.ToString().ToUpper() + "}\\Programmable");

        // Create the HKCU\\Software\\Microsoft\\Office\\Outlook\\AddIns\\{PROG_ID} key
        Registry.CurrentUser.CreateSubKey(_addinOfficeRegistryKey + _progId);
        // CreateSubKey on the line above discards the key it returns, so the key is opened again
        // here with write access.
        RegistryKey officeRegKey = Registry.CurrentUser.OpenSubKey(_addinOfficeRegistryKey + _progId, true);
        // LoadBehavior 3 tells Outlook to load the add-in and to load it at every startup.
        officeRegKey.SetValue("LoadBehavior", 3);
        officeRegKey.SetValue("FriendlyName", _addinFriendlyName);
        officeRegKey.SetValue("Description", _addinDescription);
        officeRegKey.Close();
      }
      catch (Exception ex)
      {
        // In the format string, {1} is the newline and {0} is the message. A message "X" becomes
        // two newlines, "Details:", two newlines, then "X".
        string strTxt = string.Format("{1}{1}Details:{1}{1}{0}", ex.Message, Environment.NewLine);
        System.Windows.MessageBox.Show("An error occured." + strTxt,
          "Register " + _progId,
          MessageBoxButton.OK,
          MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Unregister Add-In
    /// </summary>
    /// <param name="type">Add-In type</param>
    [ComUnregisterFunction]
    public static void UnregisterFunction(Type type)
    {
      // Only the Programmable subkey and the per-user Outlook add-in key are removed. Passing
      // false means a key that is already gone does not throw.
      try
      {
        // Remove the key that marks this COM object as a managed add-in
        Registry.ClassesRoot.DeleteSubKey("CLSID\\{" + type.GUID.ToString().ToUpper() + "}\\Programmable", false);


        // Remove the HKCU\\Software\\Microsoft\\Office\\Outlook\\AddIns\\{PROG_ID} key
        Registry.CurrentUser.DeleteSubKey(_addinOfficeRegistryKey + _progId, false);
      }
      catch (Exception ex)
      {
        string strTxt = string.Format("{1}{1}Details:{1}{1}{0}", ex.Message, Environment.NewLine);
        System.Windows.MessageBox.Show("An error occured." + strTxt,
          "Unregister " + _progId,
          MessageBoxButton.OK,
          MessageBoxImage.Error);
      }
    }
    #endregion

    #endregion

    #region IDTExtensibility2

    /// <summary>
    /// Outlook calls this when its add-in list changes; no action is needed.
    /// </summary>
    void NetOffice.Tools.IDTExtensibility2.OnAddInsUpdate(ref Array custom)
    {
      
    }

    void NetOffice.Tools.IDTExtensibility2.OnBeginShutdown(ref Array custom)
    {

    }

    /// <summary>
    /// Any exception from ThisAddIn_Shutdown is swallowed, so the Outlook wrapper is still disposed
    /// and the globals are still cleared afterwards.
    /// </summary>
    private void ExecuteShutdown()
    {
      try
      {
        ThisAddIn_Shutdown(this, EventArgs.Empty);
      }
      catch (Exception ex)
      {
        ObjectHelper.NOOP(ex);
      }

      if (null != _outlookApplication)
      {
        _outlookApplication.Dispose();
        _outlookApplication = null;
      }

      // Clearing these tells code that reaches the add-in through Globals that it is gone.
      Globals.AddinEnabled = false;
      Globals.ThisAddIn = null;
    }

    /// <summary>
    /// Outlook passes its raw COM application object. It is wrapped once, with no parent, in the
    /// static NetOffice Application that the Application property returns.
    /// </summary>
    void NetOffice.Tools.IDTExtensibility2.OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
    {
      if (_outlookApplication == null)
      {
        _outlookApplication = new NetOffice.OutlookApi.Application(null, application);
      }

      ExecuteStartup();
    }

    void NetOffice.Tools.IDTExtensibility2.OnDisconnection(ext_DisconnectMode removeMode, ref Array custom)
    {
      ExecuteShutdown();
    }

    void NetOffice.Tools.IDTExtensibility2.OnStartupComplete(ref Array custom)
    {
      
    }

    /// <summary>
    /// The globals are set before startup runs, so code called during startup can already reach
    /// this instance through Globals.ThisAddIn.
    /// </summary>
    private void ExecuteStartup()
    {
      try
      {
        Globals.ThisAddIn = this;
        Globals.AddinEnabled = true;
        ThisAddIn_Startup(this, EventArgs.Empty);
      }
      catch (Exception ex)
      {
        // A startup failure is reported but does not stop the post below, so ZoominStartup is
        // still scheduled.
        System.Windows.MessageBox.Show("OnConnection Failed: Unable to load add-in:\n" +
          ex.GetType().Name + ":\n" +
          ex.Message + " " + ex.StackTrace, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
      }

      // Deferred through a delayed add-in-thread post, so ZoominStartup runs on the add-in thread
      // after OnConnection has returned.
      Globals.DelayAddinThreadPost(ZoominStartup, 10);
    }
    
    #endregion

    #region RibbonCAllBacks
    /// <summary>
    /// Outlook may ask for the ribbon XML before Ribbon_Load, so both methods create the ribbon if
    /// it does not exist yet.
    /// </summary>
    string NetOffice.OfficeApi.IRibbonExtensibility.GetCustomUI(string RibbonID)
    {
      if (_ribbon == null) _ribbon = new BelvoNor.Controls.Ribbon.OutlookRibbon(this);      
      return _ribbon.GetCustomUI(RibbonID);
    }

    public void Ribbon_Load(IRibbonUI ribbonUI)
    {
      if (_ribbon == null) _ribbon = new BelvoNor.Controls.Ribbon.OutlookRibbon(this);      
      _ribbon.Ribbon_Load(ribbonUI);
    }

    /// <summary>
    /// These callbacks pass straight to _ribbon. They depend on GetCustomUI or Ribbon_Load having
    /// created it first.
    /// </summary>
    public bool RibbonIsVisible(IRibbonControl pRibbonControl)
    {
      return _ribbon.RibbonIsVisible(pRibbonControl); 
    }

    public bool RibbonIsEnabled(IRibbonControl pRibbonControl)
    {
      return _ribbon.RibbonIsEnabled(pRibbonControl);
    }
    
    public String RibbonGetLabel(IRibbonControl pRibbonControl)
    {
      return _ribbon.RibbonGetLabel(pRibbonControl);
    }

    public string RibbonScreenTip(IRibbonControl pRibbonControl)
    {
      return _ribbon.RibbonScreenTip(pRibbonControl); 
    }
    
    public stdole.IPictureDisp RibbonGetImage(IRibbonControl pRibbonControl)
    {
      return _ribbon.RibbonGetImage(pRibbonControl); 
    }

    public void RibbonExecute(IRibbonControl pRibbonControl)
    {
      _ribbon.RibbonExecute(pRibbonControl); 
    }

    /// <summary>
    /// Built-in Office controls are always reported visible and enabled.
    /// </summary>
    public bool RibbonIsMsoVisible(IRibbonControl pRibbonControl)
    {
      return true;
    }

    public bool RibbonIsMsoEnabled(IRibbonControl pRibbonControl)
    {
      return true;
    }

    public void RibbonOnMsoAction(IRibbonControl pRibbonControl, ref bool pCancelDefault)
    {
      // With both checks returning true, the expression is !true || !true, which is false, so
      // Outlook's default action for the built-in control always runs.
      pCancelDefault = (!RibbonIsMsoEnabled(pRibbonControl) || !RibbonIsMsoVisible(pRibbonControl));
    }


    #endregion

    #region Custom Task Pane

    void ICustomTaskPaneConsumer.CTPFactoryAvailable(object CTPFactoryInst)
    {
      _ctpFactory = CTPFactoryInst;

      // The factory is kept in _ctpFactory and also handed to the CTPFactoryGettingTaskPane
      // singleton.
      CTPFactoryGettingTaskPane.Instance.CTPFactoryAvailable(_ctpFactory);
    }
    #endregion

    #region FormsManager
    /// <summary>
    /// Raised by FormsManager.Initialize in ZoominStartup. Its handlers are attached before the two
    /// form items are registered.
    /// </summary>
    private void FormsManager_OnInitialize()
    {
      FenveRaManager.CurrentInstance.OBDELIXBeforeFormInstanceCreate += FormsManager_OBDELIXBeforeFormInstanceCreate;
      FenveRaManager.CurrentInstance.OBDELIXBeforeFolderSwitchEx += FormsManager_OBDELIXBeforeFolderSwitchEx;
      FenveRaManager.CurrentInstance.OBDELIXFolderSwitch += FormsManager_OBDELIXFolderSwitch;
      FenveRaManager.CurrentInstance.OBDELIXFolderSwitchEx += FormsManager_OBDELIXFolderSwitchEx;
      FenveRaManager.CurrentInstance.OBDELIXNewInspector += FormsManager_OBDELIXNewInspector;
      FenveRaManager.CurrentInstance.OnError += FormsManager_OnError;

      FormsManager.Items.Add(DashboardViewHost.GetFormsCollectionItem());
      FormsManager.Items.Add(AddStackForm.GetFormsCollectionItem());

    }

    /// <summary>
    /// Runs for forms created for an explorer window; other forms pass through unchanged. Creation
    /// starts cancelled and is allowed again only when the explorer is known to OomApplication. The
    /// DashboardPane form is also limited to instance 0. For example, DashboardPane in an explorer
    /// with InstanceNumber 1 returns with Cancel still true.
    /// </summary>
    private void FormsManager_OBDELIXBeforeFormInstanceCreate(object sender, BeforeFormInstanceCreateEventArgs args)
    {
      if (args.ExplorerObj != null)
      {
        var runTimeExplorer = new NetOffice.OutlookApi.Explorer(null, args.ExplorerObj);
        // Cancel is set before the lookups, so both early returns leave the form cancelled.
        args.Cancel = true;
        var oomExplorer = Globals.ThisAddIn.GetOomExplorer(runTimeExplorer);
        if (oomExplorer == null)
          return;
        if ((args.Item.Tag == "DashboardPane") && (oomExplorer.InstanceNumber != 0))
          return;
        args.Cancel = false;
      }
    }

    private void FormsManager_OBDELIXBeforeFolderSwitchEx(object sender, BeforeFolderSwitchExEventArgs args)
    {
    }
    private void FormsManager_OBDELIXFolderSwitch(object sender, FolderSwitchEventArgs args)
    {
    }
    private void FormsManager_OBDELIXFolderSwitchEx(object sender, FolderSwitchExEventArgs args)
    {
    }
    private void FormsManager_OBDELIXNewInspector(object inspectorObj)
    {
    }
    private void FormsManager_OnError(object sender, FenveRa.ErrorEventArgs args)
    {
    }
    #endregion

    #region members

    internal static NetOffice.OutlookApi.Application Application
    {
      get { return _outlookApplication; }
    }

    SynchronizationContext SyncContext { get { return _scntx; } }
    public int ThreadId { get { return _threadid; } }

    /// <summary>
    /// Created lazily on first access, with this instance passed to the constructor.
    /// </summary>
    public Model.ZoominModel ZoominModel { get { return _model ?? (_model = new Model.ZoominModel(this)); } }
    public OomApplication OomApplication { get { return _app ?? (_app = new OomApplication(this)); } }
    /// <summary>
    /// Built on first access. Each OOM event type gets one handler, and the overloaded handler
    /// names are resolved by event type. A handler's bool result reports whether it handled the
    /// event.
    /// </summary>
    public OomEventDispatcher EventDispatcher { get {
      if (_evtdisp == null)
      {
        _evtdisp = new OomEventDispatcher();
        _evtdisp.SetEventHandler<OomAccountCreatedEvent>(HandleOomAccountEvent);
        _evtdisp.SetEventHandler<OomAccountLoadedEvent>(HandleOomAccountEvent);
        _evtdisp.SetEventHandler<OomAccountSelectedEvent>(HandleOomAccountEvent);
        _evtdisp.SetEventHandler<OomStackLoadedEvent>(HandleOomStackLoadedEvent);
        _evtdisp.SetEventHandler<OomStackCreatedEvent>(HandleOomStackCreatedEvent);
        _evtdisp.SetEventHandler<OomStackUpdatedEvent>(HandleOomStackUpdatedEvent);
        _evtdisp.SetEventHandler<OomStackDeletedEvent>(HandleOomStackDeletedEvent);
        _evtdisp.SetEventHandler<OomStackNeededEvent>(HandleOomStackNeededEvent);
        _evtdisp.SetEventHandler<OomMailSummarizeEvent>(HandleOomMailSummarizeEvent);
        _evtdisp.SetEventHandler<OomMailLoadedEvent>(HandleOomMailLoadedEvent);
        _evtdisp.SetEventHandler<OomMailCreatedEvent>(HandleOomMailCreatedEvent);
        _evtdisp.SetEventHandler<OomMailSyncEvent>(HandleOomMailSyncEvent);
        _evtdisp.SetEventHandler<OomMailDeletedEvent>(HandleOomMailDeletedEvent);
        _evtdisp.SetEventHandler<OomMailEvaluationRequestEvent>(HandleOomMailEvaluationRequestEvent);
        _evtdisp.SetEventHandler<OomMailAllLoadedEvent>(HandleOomMailEvent);
        _evtdisp.SetEventHandler<OomExplorerCreateEvent>(HandleOomExplorerEvent);
        _evtdisp.SetEventHandler<OomExplorerSelectionEvent>(HandleOomExplorerEvent);
        _evtdisp.SetEventHandler<OomExplorerActivateEvent>(HandleOomExplorerEvent);
        _evtdisp.SetEventHandler<OomExplorerFolderSwitchEvent>(HandleOomExplorerEvent);
        _evtdisp.SetEventHandler<OomExplorerCloseEvent>(HandleOomExplorerEvent);
        _evtdisp.SetEventHandler<OomExplorerStackSwitchEvent>(HandleOomExplorerEvent);
        _evtdisp.SetEventHandler<OomFolderAddedEvent>(HandleOomFolderEvent);
        _evtdisp.SetEventHandler<OomFolderRemovedEvent>(HandleOomFolderEvent);
      }
      return _evtdisp;
    } }
    public BackgroundWork BackgroundWork
    {
      // Built with _scntx, so it must first be used after ThisAddIn_Startup has created the
      // context.
      get { return _backgroundWork ?? (_backgroundWork = new BackgroundWork(_scntx)); }
    }
    public Controls.Ribbon.OutlookRibbon Ribbon { get { return _ribbon ?? (_ribbon = new Controls.Ribbon.OutlookRibbon(this)); } }
    #endregion

    #region privates

    /// <summary>
    /// Returns the context or null. Installing it on the current thread makes it the context that
    /// later SynchronizationContext.Current calls on this thread see.
    /// </summary>
    private SynchronizationContext CreateModelSyncContext()
    {
      // Dispatcher.CurrentDispatcher creates a dispatcher for the calling thread if that thread
      // has none.
      Dispatcher dsptcr = Dispatcher.CurrentDispatcher;
      if (null == dsptcr)
        return null;

      DispatcherSynchronizationContext dsc = new DispatcherSynchronizationContext(dsptcr);
      if (null == dsc)
        return null;

      //
      // Install the dispatcher synchronization context onto the current thread.
      // This will force the Outlook UI thread to execute the marshalled calls.
      //
      SynchronizationContext.SetSynchronizationContext(dsc);

      return dsc;
    }

    #endregion



    #region Handle ZOOM-IN Startup event 
    /// <summary>
    /// Posted from ExecuteStartup and runs on the add-in thread. It relies on
    /// System.Windows.Application.Current having been created in ThisAddIn_Startup.
    /// </summary>
    private void ZoominStartup()
    {
      //Before any UI show it is important to merge the application wide resources 
      ResourceDictionary rsrcDict = System.Windows.Application.LoadComponent(new Uri("BelvoNor;component/Resources/ResourceDictionary.xaml", UriKind.Relative)) as ResourceDictionary;
      System.Windows.Application.Current.Resources.MergedDictionaries.Add(rsrcDict);

      FormsManager = FenveRaManager.CurrentInstance;

      // The handler is attached before Initialize, so the initialize event raised by Initialize
      // reaches FormsManager_OnInitialize.
      FormsManager.OnInitialize += FormsManager_OnInitialize;
      FormsManager.Initialize(_outlookApplication.UnderlyingObject);
      // Starts the object-model layer, whose events come back through HandleOomEvent.
      OomApplication.StartUsing();
      // The update check runs on the thread pool. Any exception from it is swallowed by that
      // QueueWorkItem overload.
      QueueWorkItem("UpdateChecker", UpdateChecker.CheckUpdate, null);

    }
 
    #endregion

    #region handle Application Events

    /// <summary>
    /// Writes the licensing settings between two separator lines. LastAcceptedLicenseTime is logged
    /// both as stored (UTC) and converted to local time.
    /// </summary>
    private void LogLicensingSettings()
    {
      LogManager.Log(LogSeverityType.Info, "=====================================================================================");
      LogManager.Log(LogSeverityType.Info, "UseLicenseServer: " + ZoominSettings.UseLicenseServer);
      LogManager.Log(LogSeverityType.Info, "UseStaging: " + ZoominSettings.UseStaging);
      LogManager.Log(LogSeverityType.Info, "Url: " + ZoominSettings.LicenseServer);
      LogManager.Log(LogSeverityType.Info, "AuthenticationEmail: " + ZoominSettings.AuthenticationEmail);
      LogManager.Log(LogSeverityType.Info, "LicenseExpirationCheckPeriod: " + ZoominSettings.LicenseExpirationCheckPeriod);
      LogManager.Log(LogSeverityType.Info, "OfflineCheckPeriod: " + ZoominSettings.OfflineCheckPeriod);
      LogManager.Log(LogSeverityType.Info, "OfflineModeDuration: " + ZoominSettings.OfflineModeDuration);
      LogManager.Log(LogSeverityType.Info, "UrlsCheckPeriod: " + ZoominSettings.UrlsCheckPeriod);
      LogManager.Log(LogSeverityType.Info, "LastAcceptedLicenseTime: (UCT) " + ZoominSettings.LastAcceptedLicenseTime + " (Local) " + ZoominSettings.LastAcceptedLicenseTime.ToLocalTime());
      LogManager.Log(LogSeverityType.Info, "=====================================================================================");
    }

    #region DebugCommands
    /// <summary>
    /// Collects, waits for finalizers, then collects again, so objects released only by finalizers
    /// are reclaimed in the second pass.
    /// </summary>
    [DebugCommand]
    static void GarbageCollect()
    {
      GC.Collect();
      GC.WaitForPendingFinalizers();
      GC.Collect();
    }

    [DebugCommand]
    static void DebugConsole()
    {
      new ZoominDebugWindow(Globals.ThisAddIn.ZoominModel).Show();
    }

    [DebugCommand]
    static void ClearStacksAndSettings()
    {
      // Clears settings on the OOM account that matches the model's active account.
      OomAccount oomacc = Globals.ThisAddIn.GetOomAccount(Globals.ThisAddIn.ZoominModel.ActiveAccount);
      oomacc.ClearSettings();
    }
    #endregion

    #endregion



    #region summary

    /// <summary>
    /// The stack list, checksum and queue are captured on the calling thread before the work is
    /// queued. Evaluation then uses stacks that match the recorded checksum even if they change
    /// meanwhile. The thread-pool item gathers every mail needing evaluation and passes them to the
    /// queue in sets of at most 512.
    /// </summary>
    private void DispatchEvaluationRequests(OomAccount outlookAccount, ZoominAccount account)
    {
      var currentStacks = account.Stacks.ToList();
      var checksum = account.StackContentsChecksum;
      var queue = GetSummarizationQueue(account);

      QueueWorkItem("Dispatching Evaluation Requests", delegate
        {
          var requests = new List<Helpers.SummarizationQueue.EvaluationRequest>();
          foreach (var email in account.EnumNeedEvalEMails())
          {
            var req = new Helpers.SummarizationQueue.EvaluationRequest(email.EntryID);
            req.modelMail = email;
            req.Params = email.EvaluationParameters;
            requests.Add(req);
          }

          // Nothing is sent to the queue when no mail needs evaluation.
          if (requests.Count > 0)
          {
            var requestSets = SplitList<Helpers.SummarizationQueue.EvaluationRequest>(requests, 512);
            foreach (var set in requestSets)
              queue.ExecuteEvaluationRequests(set, currentStacks, checksum, account);
          }
        }, null);


    }
    #endregion


    #region OOM Event Dispatcher

    /// <summary>
    /// Returns whatever DispatchEvent reports. False means the event was not handled.
    /// </summary>
    internal bool HandleOomEvent(OomEvent evt)
    {
      if (!EventDispatcher.DispatchEvent(evt))
        return false;   // event not handled ... 

      return true;
    }

    #region OomAccount Events Handlers

    /// <summary>
    /// Builds a model account from a newly created Outlook account and adds it to
    /// ZoominModel.Accounts. It returns false only when the event carries no account.
    /// </summary>
    private bool HandleOomAccountEvent(OomAccountCreatedEvent evt)
    {
      if (evt.Account == null)
        return false;

      LogManager.Log(LogSeverityType.Info, "OomAccountCreatedEvent : {0}", evt.Account.AccountID);

      // Stays None when the server version string cannot be parsed as a Version.
      Vallenex.Core.Common.Helper.MSExchangeVersion exversion = Vallenex.Core.Common.Helper.MSExchangeVersion.None;
      Version version;
      if (Version.TryParse(evt.Account.Account.ExchangeMailboxServerVersion, out version))
      {
        exversion = Vallenex.Core.Common.Helper.ExchangeHelper.GetExchangeVersion(version);
      }
      ZoominAccount account = new ZoominAccount
      {
        SmtpAddress = Vallenex.Core.SmtpAddress.NormalizeAddress(evt.Account.SmtpAddress, true),
        DisplayName = evt.Account.DisplayName,
        AccountType = OomAccount.ToZoominAccountType(evt.Account.Type),
        ExchangeServerName = evt.Account.Account.ExchangeMailboxServerName,
        ExchangeServerVersion = exversion,
        IsCachedMode = evt.Account.IsCachedMode,
      };

      ZoominModel.Accounts.Add(account);
      LogManager.Log(LogSeverityType.Info, "Added account {0} to model", account);

      return true;
    }

    /// <summary>
    /// Fired once all accounts are loaded. When ChooseZoominAccount reports that no account was
    /// chosen, the accounts not already reported as unsupported are sent to analytics.
    /// </summary>
    private bool HandleOomAccountEvent(OomAccountLoadedEvent evt)
    {
      LogManager.Log(LogSeverityType.Info, "OomAccountLoadedEvent - All accounts now loaded");

      bool chosen;
      ZoominModel.ChooseZoominAccount(out chosen);
      if (!chosen)
      {
        SendAnalyticsUnsupportedAccounts();
      }

      return true;
    }

    /// <summary>
    /// Makes the selected account active. It then starts analytics for it and sets up licensing. It
    /// returns false if the account is not in the model.
    /// </summary>
    private bool HandleOomAccountEvent(OomAccountSelectedEvent evt)
    {
      LogManager.Log(LogSeverityType.Info, "OomAccountSelectedEvent");

      ZoominAccount account = GetModelAccount(evt.Account);

      if (account == null)
        return false;

      account.CutoffDate = evt.Account.SettingsFolder.Setting.CutoffDate;

      ZoominModel.ActiveAccount = account;
      StartAnalyticsEngine(account);

      LogLicensingSettings();

      // Subscribed before the licence is set or checked, so a validity change raised by either
      // step reaches OnLicenseCheckValidChanged.
      ZoominModel.License.OnLicenseValidityChanged += OnLicenseCheckValidChanged;

      // These are created even without a license server, so shutdown calls Stop and Dispose on
      // them whenever an account was selected.
      _licenseTaskFactory = new LicenseTaskFactory();
      _remoteConfigUpdater = new RemoteConfigUpdater(this, _licenseTaskFactory);
      _licenseChecker = new LicenseChecker(this, _licenseTaskFactory);

      // If we are not using the license server then we need to make the program assume it's valid forever
      if (!ZoominSettings.UseLicenseServer)
      {
        // Without a licence server, a full licence that expires at DateTime.MaxValue is set, and
        // the updater and checker are created but never started.
        ZoominModel.License.Set(LicenseService.LicenseType.Full, DateTime.MaxValue.ToUniversalTime());
      }
      else
      {
        _remoteConfigUpdater.Start();
        _licenseChecker.Start();
      }

      return true;
    }

    /// <summary>
    /// On a change to valid, the active account's OOM object is started. A change to invalid does
    /// nothing here.
    /// </summary>
    private void OnLicenseCheckValidChanged(bool isValid)
    {
      if (isValid)
      {
        var acc = GetOomAccount(ZoominModel.ActiveAccount);
        if (acc != null)
          acc.StartUsing();
      }
    }

    /// <summary>
    /// Builds a stack generator for the folder type that raised the event and marks the account as
    /// a first encounter. It then posts the generation to the add-in thread, so this handler
    /// returns before generation runs.
    /// </summary>
    private bool HandleOomStackNeededEvent(OomStackNeededEvent evt)
    {
      LogManager.Log("Generating stacks");

      StackGenerationProcess generateStacks = null;

      if (evt.Source is OomStacksFolder)
      {
        generateStacks = new StackGenerationProcess(evt.Account, evt.Source as OomStacksFolder);
      }
      else
      {
        generateStacks = new StackGenerationProcess(evt.Account, evt.Source as OomLegacyStacksFolder);
      }

      evt.Account.FirstEncounter = true;
      if(!_firstEncounterPushed)
      {
        PushFirstEncounterNotification();
      }

      AddinThreadPost(delegate
      {
        generateStacks.Run();

      }, null);  // run the stack generation on the add-in thread

      return true;
    }

    /// <summary>
    /// Schedules an auto-closing info notification through a delayed add-in-thread post. The flag
    /// is set immediately, before the notification appears.
    /// </summary>
    public void PushFirstEncounterNotification()
    {
      Globals.DelayAddinThreadPost(new Action(
        () => new ZoominNotification
          {
            Style = ZoominNotificationStyle.Info,
            Flags = ZoominNotificationFlag.AutoClose,
            NotificationID = "StackDetection",
            Text = SRCS.StackDetectionMessage
          }.Push(ZoominNotificationType.Standard)
        ), 100);
      _firstEncounterPushed = true;
    }

    /// <summary>
    /// Adds stacks read from storage to the matching model account. It returns false for a missing
    /// account, an empty stack list, or an address not found in the model.
    /// </summary>
    private bool HandleOomStackLoadedEvent(OomStackLoadedEvent evt)
    {
      if (evt.Account == null)
        return false;

      if (evt.Stacks.Count == 0)
        return false;

      ZoominAccount account = ZoominModel.Accounts.TryGetValue(evt.Account.SmtpAddress);
      if (account == null)
        return false;

      foreach (var stack in evt.Stacks)
      {
        LogManager.Log(LogSeverityType.Info, "Stack loaded : From: \"{0}\" About: \"{1}\"", stack.FromText, stack.AboutText);
        account.AddStack(stack);
      }

      return true;
    }

    /// <summary>
    /// Adds new stacks. Evaluation is dispatched only when the stack contents checksum changes. If
    /// the checksum is c1 before the loop and still c1 after it, no mail is re-evaluated.
    /// </summary>
    private bool HandleOomStackCreatedEvent(OomStackCreatedEvent evt)
    {
      if (evt.Account == null)
        return false;

      if (evt.Stacks.Count == 0)
        return false;

      ZoominAccount account = ZoominModel.Accounts.TryGetValue(evt.Account.SmtpAddress);
      if (account == null)
        return false;

      // record the checksum used to calculate which stacks match which emails
      var checksum = account.StackContentsChecksum;

      foreach (var stack in evt.Stacks)
      {
        LogManager.Log(LogSeverityType.Info, "OomStackCreatedEvent : From: \"{0}\" About: \"{1}\"", stack.FromText, stack.AboutText);
        account.AddStack(stack);
      }

      if(checksum != account.StackContentsChecksum)
      {
        DispatchEvaluationRequests(evt.Account, account);
      }

      return true;
    }

    /// <summary>
    /// Applies updates to existing stacks. Unlike the created handler, it does not dispatch any
    /// re-evaluation.
    /// </summary>
    private bool HandleOomStackUpdatedEvent(OomStackUpdatedEvent evt)
    {
      if (evt.Account == null)
        return false;

      if (evt.Stacks.Count == 0)
        return false;

      ZoominAccount account = ZoominModel.Accounts.TryGetValue(evt.Account.SmtpAddress);
      if (account == null)
        return false;

      foreach (var stack in evt.Stacks)
      {
        LogManager.Log(LogSeverityType.Info, "OomStackUpdatedEvent : From: \"{0}\" About: \"{1}\"", stack.FromText, stack.AboutText);
        account.UpdateStack(stack);
      }

      return true;
    }

    /// <summary>
    /// Removes each listed stack from the matching model account.
    /// </summary>
    private bool HandleOomStackDeletedEvent(OomStackDeletedEvent evt)
    {
      if (evt.Account == null)
        return false;

      if (evt.Stacks.Count == 0)
        return false;

      ZoominAccount account = ZoominModel.Accounts.TryGetValue(evt.Account.SmtpAddress);
      if (account == null)
        return false;

      foreach (var stack in evt.Stacks)
      {
        LogManager.Log(LogSeverityType.Info, "OomStackDeletedEvent : From: {0} About: {1}", stack.FromText, stack.AboutText);
        account.DeleteStack(stack);
      }

      return true;
    }



    /// <summary>
    /// Fired once an account's mail has finished loading. It starts the recurring statistics sends
    /// and marks the account as loaded.
    /// </summary>
    private bool HandleOomMailEvent(OomMailAllLoadedEvent evt)
    {
      if (evt.Account == null)
        return false;

      ZoominAccount account = ZoominModel.Accounts.TryGetValue(evt.Account.SmtpAddress);
      if (account == null)
        return false;

      SendAnalyticsAccountStats(account);
      account.IsLoaded = true;
      return true;
    }
    #endregion

    #region Email Events Handlers

    /// <summary>
    /// Get-or-create lookup keyed by the model account object. Repeated calls for the same account
    /// return the same queue.
    /// </summary>
    public SummarizationQueue GetSummarizationQueue(ZoominAccount account)
    {
      SummarizationQueue queue;
      if (!_summarization.TryGetValue(account, out queue))
      {
        queue = new SummarizationQueue(this, account);
        _summarization.Add(account, queue);
      }

      return queue;
    }
    /// <summary>
    /// Fills in summaries in two ways. Old-style summarization runs on the thread pool in entry id
    /// batches of 5000, one work item per batch. The request parameters are also passed to the
    /// account's summarization queue.
    /// </summary>
    private bool HandleOomMailSummarizeEvent(OomMailSummarizeEvent evt)
    {
      if (evt.Account == null)
        return false;

      ZoominAccount account = GetModelAccount(evt.Account);
      if (account == null)
        return false;

      // The logged count adds the number of entry id strings to evt.Count.
      LogManager.Log(LogSeverityType.Info, "OomMailSummarizeEvent : {0} email(s) to summarize", evt.EntryIDs.Strings.Count + evt.Count);

      // split into chunks to reduce the size of the summarization call
      var chunks = evt.EntryIDs.BreakInBatches(5000);
      
      foreach (var chunk in chunks)
        QueueWorkItem("Old School Summarization", delegate{
          OomMailItem.SummarizeBatch(chunk, ZoominSettings.SummarizerVersion, _sumbatchnumber++);
        }, null);

      var queue = GetSummarizationQueue(account);
      queue.AddRequests(evt.RequestParameters, account);

      return true;
    }

    /// <summary>
    /// Sends the event's requests to the account's queue in sets of at most 512. An event whose
    /// account is not in the model still counts as handled.
    /// </summary>
    private bool HandleOomMailEvaluationRequestEvent(OomMailEvaluationRequestEvent evt)
    {
      if (evt.Account == null)
        return false;

      ZoominAccount account = GetModelAccount(evt.Account);
      if (account == null)
        return true; // no account -> no email to run

      var currentStacks = account.Stacks.ToList();
      var checksum = account.StackContentsChecksum;
      var queue = GetSummarizationQueue(account);

      var requestSets = SplitList<Helpers.SummarizationQueue.EvaluationRequest>(evt.Requests, 512);
      foreach (var set in requestSets)
        queue.ExecuteEvaluationRequests(set, currentStacks, checksum, account);

      return true;
    }
      
    /// <summary>
    /// Adds each loaded mail to the model and saves it, unless the mail came from the saving store.
    /// It then logs running totals and sends any evaluation requests in sets of 512.
    /// </summary>
    private bool HandleOomMailLoadedEvent(OomMailLoadedEvent evt)
    {
      if (evt.Account == null)
        return false;

      ZoominAccount account = GetModelAccount(evt.Account);
      if (account == null)
        return true; // no account -> no email to save

      foreach (ZoominMail email in evt.LoadedMails)
      {
        ZoominModel.AddEMail(email, account);
      }

      if (evt.LoadingSource != OomMailLoadedEvent.Origin.SavingStore)
      {
        // Save emails only if loaded for first time
        evt.Account.MessageStore.SaveExistingEmails(evt.LoadedMails);
      }

      // The folder name appears in the log only when the source is an OomFolder.
      totalMailLoaded += evt.Count;

      if (evt.Source is OomFolder)
      {
        OomFolder folder = evt.Source as OomFolder;
        LogManager.Log("Loaded {0} emails from {1}\nTotal mail loaded: {2} ", evt.Count, folder.Folder.Name, totalMailLoaded);
      }
      else
      {
        LogManager.Log("Total mail loaded: {0} ", totalMailLoaded);
      }

      {
        if(evt.EvaluationRequests.Count > 0)
        {
          var queue = GetSummarizationQueue(account);
          var currentStacks = account.Stacks.ToList();
          var checksum = account.StackContentsChecksum;

          var requestSets = SplitList<Helpers.SummarizationQueue.EvaluationRequest>(evt.EvaluationRequests, 512);
          foreach (var set in requestSets)
            queue.ExecuteEvaluationRequests(set, currentStacks, checksum, account);
        }
      }

      return true;
    }

    /// <summary>
    /// Reloads only entry ids not already present in the account's mails.
    /// </summary>
    private bool HandleOomMailCreatedEvent(OomMailCreatedEvent evt)
    {
      if (evt.Account == null)
        return false;

      LogManager.Log(LogSeverityType.Info, "OomMailCreatedEvent : {0} email(s) to load", evt.EntryIDs.Strings.Count);

      ZoominAccount account = GetModelAccount(evt.Account);
      if (account == null)
        return true; // no account -> no email to save

      foreach (string id in evt.EntryIDs)
      {
        // can be overriden by CreateStacks events
        if (!account.EMails.Contains(id))
          ReloadEmail(id, account);
      }

      return true;
    }

    /// <summary>
    /// Reconciles mails whose read state, box or entry id changed. The changed mails are saved with
    /// one SaveExistingEmails call at the end.
    /// </summary>
    private bool HandleOomMailSyncEvent(OomMailSyncEvent evt)
    {
      if (evt.Account == null)
        return false;

      ZoominAccount account = GetModelAccount(evt.Account);
      if (account == null)
        return true; // no account -> no email to save

      var EMailsToSave = new List<ZoominMail>();

      foreach (OomMailSyncEvent.SyncValue val in evt.SyncValues)
      {
        // A mail counts as modified when it has no recorded original id, or when that id differs
        // from its current one by ordinal comparison. For example, an original "A" with a current
        // "B" is modified, while "A" with "A" is not.
        bool modified = (string.IsNullOrEmpty(val.OriginalEntryId) || !val.OriginalEntryId.Equals(val.EntryID, StringComparison.Ordinal));
        if (modified)
        {
          MailItem outlookMail = Globals.GetItemFromId(val.EntryID) as MailItem;

          // An id that cannot be resolved to a mail item is skipped entirely, including the update
          // step below.
          if (outlookMail == null) continue;

          SyncEntryId(account, outlookMail);
          ZoominMail modelMail = OomMailItem.ReadZoominMail(outlookMail);

          if (modelMail != null)
            ZoominModel.AddEMail(modelMail, account);

          EMailsToSave.Add(modelMail);

          outlookMail.Dispose();
        }

        ZoominMail mail;
        // If the model does not know the id, the mail is reloaded from Outlook and the update is
        // retried once. Whatever mail the second attempt returns is then saved.
        if (!account.UpdateEMail(val.EntryID, val.Box, val.Flags.HasFlag(BusinessMail.PR_MESSAGE_FLAGS_VALUES.MSGFLAG_READ), out mail))
        {
          ReloadEmail(val.EntryID, account);
          account.UpdateEMail(val.EntryID, val.Box, val.Flags.HasFlag(BusinessMail.PR_MESSAGE_FLAGS_VALUES.MSGFLAG_READ), out mail);
        }
        if (mail != null)
          EMailsToSave.Add(mail);
      }

      evt.Account.MessageStore.SaveExistingEmails(EMailsToSave);

      return true;
    }

    /// <summary>
    /// Reads the mail again from Outlook. If it still exists, it is added to the model and saved;
    /// if it cannot be read, its entry is deleted from the message store.
    /// </summary>
    public void ReloadEmail(string emailEntryId, ZoominAccount account)
    {
      ZoominMail reloadedMail = OomMailItem.ReadZoominMail(emailEntryId);
      OomAccount oomAcc = GetOomAccount(account);
      if (reloadedMail != null)
      {
        LogManager.Log("Email set for reloadation:" + reloadedMail.Subject);
        ZoominModel.AddEMail(reloadedMail, account);
        oomAcc.MessageStore.SaveExistingEmail(reloadedMail);
      }
      else
      {
        oomAcc.MessageStore.DeleteExistingEmail(emailEntryId);
      }
    }

    /// <summary>
    /// Stamps a mail with its original entry id. Any model mail stored under the previously stamped
    /// id is deleted first, so the same mail is not tracked twice.
    /// </summary>
    private static void SyncEntryId(ZoominAccount account, MailItem email)
    {
      using (PropertyAccessor pa = email.PropertyAccessor)
      {
        // Delete entry with the same original ID
        string oldId;
        if (OomPropertyHelper.TryGetValue(pa, BusinessMail.MetadataProperty.WellKnownId.OriginalEntryId.MAPIProperty, out oldId))
          if (account.DeleteEMail(oldId))
            LogManager.Log("Deleting email that should have been tracked... wtf?");

        byte[] binOrigId;
        // Defaults to the current entry id. It is replaced by the long-term entry id when that
        // property can be read.
        string origId = email.EntryID;
        if (OomPropertyHelper.TryGetValue(pa, BusinessMail.MAPIProperties.PR_LONG_TERM_ENTRYID_FROM_TABLE, out binOrigId))
          origId = pa.BinaryToString(binOrigId);

        // Write original ID
        try
        {
          OomPropertyHelper.SetValue(pa, BusinessMail.MetadataProperty.WellKnownId.OriginalEntryId.MAPIProperty, origId);
          email.Save();
        }
        catch (Exception ex)
        {
          ObjectHelper.NOOP(ex);
        }
      }
    }


    /// <summary>
    /// Deletes each listed id from the model account. It returns false when the account is not in
    /// the model.
    /// </summary>
    private bool HandleOomMailDeletedEvent(OomMailDeletedEvent evt)
    {
      if (evt.Account == null)
        return false;

      ZoominAccount account = GetModelAccount(evt.Account);
      if (account == null)
        return false;

      foreach (string id in evt.EntryIDs)
      {
        account.DeleteEMail(id);
      }

      return true;
    }

    /// <summary>
    /// Removes model mails whose ids are not in existingIds. Ids are collected in a first pass and
    /// deleted in a second, so account.EMails is not changed while it is being enumerated.
    /// </summary>
    private static void SyncEmailCollection(ZoominStringSet existingIds, ZoominAccount account)
    {
      ZoominStringSet idsToRemove = new ZoominStringSet();
      // Delete ZoominMail entries
      foreach (ZoominMail email in account.EMails)
      {
        if (!existingIds.ContainsString(email.EntryID))
          idsToRemove.AddString(email.EntryID);
      }

      LogManager.Log(LogSeverityType.Info, "OomMailDeletedEvent : Deleting {0} email(s)", idsToRemove.Strings.Count);
      foreach (var id in idsToRemove.Strings)
      {
        LogManager.Log(LogSeverityType.Info, "OomMailDeletedEvent : Deleting email {0}", id);
        account.DeleteEMail(id);
      }
    }

    #endregion

    #region Explorer Events Handlers

    public int AssignExplorerInstanceNumber()
    {
      return _explorerInstance++;
    }

    /// <summary>
    /// A new model explorer starts on the model's current active account.
    /// </summary>
    private bool HandleOomExplorerEvent(OomExplorerCreateEvent evt)
    {
      LogManager.Log(LogSeverityType.Info, "OomExplorerCreateEvent ({1}): {0}", evt.Explorer.ExplorerID, evt.Explorer.ZoominViewName );

      ZoominExplorer explorer = new ZoominExplorer(evt.Explorer.ExplorerID);
      explorer.ActiveAccount = ZoominModel.ActiveAccount;
      ZoominModel.Explorers.Add(explorer);

      return true;
    }

    private bool HandleOomExplorerEvent(OomExplorerActivateEvent evt)
    {
      LogManager.Log(LogSeverityType.Info, "OomExplorerActivateEvent ({1}): {0}", evt.Explorer.ExplorerID, evt.Explorer.ZoominViewName );

      ZoominExplorer explorer = GetModelExplorer(evt.Explorer);
      if (explorer == null)
        return false;

      ZoominModel.Explorers.ActiveExplorer = explorer;
      return true;
    }

    /// <summary>
    /// A plain folder switch leaves the stack search folder view and sets the analytics view to
    /// "OutlookFolder".
    /// </summary>
    private bool HandleOomExplorerEvent(OomExplorerFolderSwitchEvent evt)
    {
      LogManager.Log(LogSeverityType.Info, "OomExplorerFolderSwitchEvent ({1}): {0}", evt.Explorer.ExplorerID, evt.Explorer.ZoominViewName );

      ZoominExplorer explorer = GetModelExplorer(evt.Explorer);
      if (explorer == null)
        return false;

      explorer.IsSearchFolderSelected = false;

      AnalyticsEngine.Current.CurrentView = "OutlookFolder";

      return true;
    }

    /// <summary>
    /// Invalidates every ribbon control so Outlook queries their state again for the new selection.
    /// </summary>
    private bool HandleOomExplorerEvent(OomExplorerSelectionEvent evt)
    {
      LogManager.Log(LogSeverityType.Info, "OomExplorerSelectionEvent ({1}): {0}", evt.Explorer.ExplorerID, evt.Explorer.ZoominViewName );

      // Force refresh ribbon state the outlook way
      Ribbon.InvalidateAllControls();

      return true;
    }

    /// <summary>
    /// Looks up by ExplorerID directly and removes the explorer from the model. It returns false if
    /// the explorer is unknown.
    /// </summary>
    private bool HandleOomExplorerEvent(OomExplorerCloseEvent evt)
    {
      LogManager.Log(LogSeverityType.Info, "OomExplorerCloseEvent ({1}): {0}", evt.Explorer.ExplorerID, evt.Explorer.ZoominViewName );

      ZoominExplorer explorer = ZoominModel.Explorers.TryGetValue(evt.Explorer.ExplorerID);
      if (explorer == null)
        return false;

      ZoominModel.Explorers.Remove(explorer);
      return true;
    }

    /// <summary>
    /// Records the box, stack and account now shown in the explorer. The analytics view becomes the
    /// box name followed by " Stack".
    /// </summary>
    private bool HandleOomExplorerEvent(OomExplorerStackSwitchEvent evt)
    {
      LogManager.Log(LogSeverityType.Info, "OomExplorerStackSwitchEvent ({1}): {0}", evt.Explorer.ExplorerID, evt.Explorer.ZoominViewName );

      ZoominExplorer explorer = GetModelExplorer(evt.Explorer);
      if (explorer == null)
        return false;

      explorer.IsSearchFolderSelected = true;
      explorer.ActiveAccount = evt.ZoominAccount;
      explorer.ActiveBox = evt.ZoominBox;
      explorer.ActiveStack = evt.ZoominStack;

      AnalyticsEngine.Current.CurrentView = string.Format("{0} Stack", evt.ZoominBox);

      return true;
    }

    #endregion

    #region Folder Events Handlers

    /// <summary>
    /// Adds a model folder for a new Outlook folder. The kind comes from the root folder's stock
    /// folder info, or is Custom when there is none. It is a root only when the root lookup returns
    /// this same folder object.
    /// </summary>
    private bool HandleOomFolderEvent(OomFolderAddedEvent evt)
    {
      if (evt.Account == null)
        return false;

      ZoominAccount account = GetModelAccount(evt.Account);
      if (account == null)
        return true;

      OomRootMailFolder root = OomRootMailFolder.GetRootMailFolder(evt.Folder);
      if (root == null)
        return true;

      ZoominFolderKind folderKind = ZoominFolderKind.Undefined;
      if (root.StockFolderInfo == null)
        folderKind = ZoominFolderKind.Custom;
      else
        folderKind = root.StockFolderInfo.ToFolderKind();

      bool isRoot = ReferenceEquals(evt.Folder, root);

      var folder = new ZoominFolder(evt.Folder.EntryID, folderKind, isRoot) { Pathname = evt.Folder.Pathname };

      account.Folders.Add(folder);

      return true;
    }

    /// <summary>
    /// Folder removal changes nothing in the model but is reported as handled.
    /// </summary>
    private bool HandleOomFolderEvent(OomFolderRemovedEvent evt)
    {
      return true;
    }

    #endregion

    #endregion

    #region helpers

    /// <summary>
    /// Model accounts are keyed by SMTP address. A null OOM account gives null.
    /// </summary>
    public ZoominAccount GetModelAccount(OomAccount account)
    {
      if (account == null)
        return null;

      return ZoominModel.Accounts.TryGetValue(account.SmtpAddress);
    }

    /// <summary>
    /// OOM accounts are looked up by the model account's AccountID.
    /// </summary>
    public OomAccount GetOomAccount(ZoominAccount account)
    {
      if (account == null)
        return null;

      return OomApplication.Accounts.TryGetAccount(account.AccountID);
    }

    /// <summary>
    /// Resolves the account through the mail's parent folder. It gives null when the parent is not
    /// a MAPIFolder.
    /// </summary>
    public OomAccount GetOomAccount(MailItem email)
    {
      if (email == null)
        return null;

      MAPIFolder folder = email.Parent as MAPIFolder;
      if (folder == null)
        return null;

      return GetOomAccount(folder);
    }

    public OomAccount GetOomAccount(MAPIFolder folder)
    {
      if (folder == null)
        return null;

      return OomApplication.Accounts.FindAccountByStoreID(folder.StoreID);
    }


    public ZoominExplorer GetModelExplorer(OomExplorer explorer)
    {
      if (explorer == null)
        return null;

      return ZoominModel.Explorers.TryGetValue(explorer.ExplorerID);
    }

    public ZoominExplorer GetModelExplorer(NetOffice.OutlookApi.Explorer explorer)
    {
      if (explorer == null)
        return null;

      var oomExplorer = OomApplication.GetOomExplorer(explorer);
      return GetModelExplorer(oomExplorer);
    }

    public OomExplorer GetOomExplorer(ZoominExplorer explorer)
    {
      if (explorer == null)
        return null;

      return OomApplication.Explorers.Collection.TryGetValue(explorer.ExplorerID);
    }

    public OomExplorer GetOomExplorer(NetOffice.OutlookApi.Explorer explorer)
    {
      if (explorer == null)
        return null;

      return OomApplication.GetOomExplorer(explorer);
    }

    /// <summary>
    /// Looks in the active account's store first and then in every store. An empty id, or an
    /// exception from either lookup, gives null.
    /// </summary>
    public object GetItemFromId(string entryid)
    {
      if (string.IsNullOrEmpty(entryid))
        return null;

      if (defaultStoreId == null)
      {
        //active store 
        OomAccount acc = GetOomAccount(ZoominModel.ActiveAccount);
        if (acc != null)
          defaultStoreId = acc.Store.StoreId;
      }

      try
      {
        //Searching for email first in Zoomin active account store
        if (defaultStoreId != null)
        {
          object item = null;
          item = OomApplication.ApplicationSession.GetItemFromID(entryid, defaultStoreId);
          if (item != null)
            return item;
        }
        // if email not found in active account store then look in all stores
        return OomApplication.ApplicationSession.GetItemFromID(entryid);
      }
      catch (Exception e)
      {
        ObjectHelper.NOOP(e);
        return null;
      }
    }

    /// <summary>
    /// Compares two entry IDs through the Outlook session.
    /// </summary>
    /// <param name="entryid1"></param>
    /// <param name="entryid2"></param>
    /// <returns></returns>
    public bool CompareItemFromIds(string entryid1, string entryid2)
    {
      if (string.IsNullOrEmpty(entryid1) || string.IsNullOrEmpty(entryid2))
        return false;

      try
      {
        return OomApplication.ApplicationSession.CompareEntryIDs(entryid1, entryid2);
      }
      catch (Exception e)
      {
        ObjectHelper.NOOP(e);
        return false;
      }
    }

    /// <summary>
    /// Returns null for an empty id or when the session lookup throws.
    /// </summary>
    public AddressEntry GetAddressEntryFromID(string entryid)
    {
      if (string.IsNullOrEmpty(entryid))
        return null;

      try
      {
        return OomApplication.ApplicationSession.GetAddressEntryFromID(entryid);
      }
      catch (Exception e)
      {
        ObjectHelper.NOOP(e);
        return null;
      }
    }

    /// <summary>
    /// Splits a list into consecutive ranges of at most size items each. For example, 1100 items
    /// with size 512 give ranges of 512, 512 and 76. An empty list gives no ranges. Size must be
    /// positive, or the loop never advances.
    /// </summary>
    public static List<List<T>> SplitList<T>(List<T> inputList, int size)
    {
      var partitions = new List<List<T>>();

      for (int i = 0; i < inputList.Count; i += size)
      {
        partitions.Add(inputList.GetRange(i, Math.Min(size, inputList.Count - i)));
      }

      return partitions;
    }


    /// <summary>
    /// Returns null for an empty address or when the session call throws.
    /// </summary>
    public Recipient CreateRecipient(string address)
    {
      if (string.IsNullOrEmpty(address))
        return null;

      try
      {
        return OomApplication.ApplicationSession.CreateRecipient(address);
      }
      catch (Exception e)
      {
        ObjectHelper.NOOP(e);
        return null;
      }
    }

    /// <summary>
    /// Shows a closable info notification and logs the exception. The exception must not be null,
    /// because its Message is read.
    /// </summary>
    public void PushDebugErrorNotification(string message, Exception e)
    {
      new ZoominNotification
      {
        Style = ZoominNotificationStyle.Info,
        Flags = ZoominNotificationFlag.CanClose,
        NotificationID = "ErrorDebugNotification",
        Text = message + ". Check logs for details"
      }.Push(ZoominNotificationType.Standard);

      LogManager.Log("PushDebugNotification: " + e.Message + "\n :" + e);
    }
    #endregion

    #region threading

    /// <summary>
    /// True only on the thread that ran ThisAddIn_Startup.
    /// </summary>
    public bool IsAddinThread()
    {
      int threadid = Thread.CurrentThread.ManagedThreadId;

      if (threadid != ThreadId)
        return false;

      return true;
    }

    /// <summary>
    /// Post queues the callback on the add-in thread and returns at once. Send blocks until the
    /// callback has run there. Both need ThisAddIn_Startup to have set the context.
    /// </summary>
    public void AddinThreadPost(SendOrPostCallback callback, object state)
    {
      SyncContext.Post(callback, state);
    }

    public void AddinThreadSend(SendOrPostCallback callback, object state)
    {
      SyncContext.Send(callback, state);
    }

    /// <summary>
    /// The notifier is started on the calling thread and disposed when the work ends. Unlike the
    /// overload below, exceptions from the work are not caught here.
    /// </summary>
    public bool QueueWorkItem(string debugName, string JobCategory, Action work, object callbackObject)
    {
      BackgroundWork.Notifier notifier = BackgroundWork.StartWork(debugName, "");

      return ThreadPool.QueueUserWorkItem((state) =>
      {
        using (notifier)
          work();
      }, callbackObject);
    }


    /// <summary>
    /// Same as above, but any exception from the work is swallowed after the notifier has been
    /// disposed.
    /// </summary>
    public bool QueueWorkItem(string debugName, Action work, object callbackObject)
    {
      BackgroundWork.Notifier notifier = BackgroundWork.StartWork(debugName, "");

      return ThreadPool.QueueUserWorkItem((state) =>
      {
        try
        {
          using (notifier)
            work();
        }
        catch (Exception ex)
        {
          ObjectHelper.NOOP(ex);
        }
      }, callbackObject);
    }

    public bool QueueWorkItem(string debugName, Action work)
    {
      return QueueWorkItem(debugName, work, null);
    }

    #region delayed posts

    /// <summary>
    /// A single delayed add-in-thread post that can be cancelled. It is registered with its parent
    /// by key and removes itself once it finishes or is cancelled.
    /// </summary>
    public class DelayedPost
    {
      /// <summary>
      /// Shared by every instance and incremented with Interlocked, so each post gets a distinct
      /// key.
      /// </summary>
      static int count = 0;
      private ThisAddIn _parent = null;

      public bool Canceled { get; set; }
      public bool Completed { get; set; }

      internal DelayedPost(ThisAddIn parent)
      {
        Key = Interlocked.Increment(ref count);
        Canceled = Completed = false;
        _parent = parent;
      }

      internal int Key { get; private set; }

      /// <summary>
      /// A pool thread sleeps for the delay and then posts the work to the add-in thread. Canceled
      /// is checked again on the add-in thread, because CancelAllPosts may run between the post and
      /// its execution.
      /// </summary>
      internal void DelayExecute(Action work, TimeSpan delay)
      {
        bool queued = ThreadPool.QueueUserWorkItem((state) =>
          {
            Thread.Sleep(delay);

            if (!Canceled)
            {
              Globals.ThisAddIn.AddinThreadPost(delegate(object innerState)
              {
                if (!Canceled)
                {
                  try
                  {
                    work();
                    // Completed is set only when the work returns without throwing. Exceptions
                    // from the work are swallowed.
                    Completed = true;
                  }
                  catch (Exception ex)
                  {
                    ObjectHelper.NOOP(ex);
                  }
                }

                // The post deregisters itself whether it ran, was cancelled or threw.
                _parent.DelayPostCompleted(this);

              }, null);
            }
            else
              _parent.DelayPostCompleted(this);

          }, null);

        // If the pool refuses the item, the post is marked cancelled.
        if (!queued)
          Canceled = true;
      }
    }

    /// <summary>
    /// Live delayed posts by key. Access is locked, because pool threads and the add-in thread both
    /// change it.
    /// </summary>
    private Dictionary<int, DelayedPost> RegisteredPosts = new Dictionary<int, DelayedPost>();

    internal void DelayPostCompleted(DelayedPost post)
    {
      lock (RegisteredPosts)
      {
        RegisteredPosts.Remove(post.Key);
      }
    }

    /// <summary>
    /// Only sets each Canceled flag. Posts still finish their sleep and then deregister themselves.
    /// </summary>
    public void CancelAllPosts()
    {
      lock (RegisteredPosts)
      {
        foreach (var kvp in RegisteredPosts)
        {
          kvp.Value.Canceled = true;
        }
      }
    }

    /// <summary>
    /// Starts the delay and then registers the post, so a later CancelAllPosts can reach it.
    /// </summary>
    public DelayedPost DelayAddinThreadPost(Action work, TimeSpan delay)
    {
      DelayedPost post = new DelayedPost(this);

      post.DelayExecute(work, delay);
      lock (RegisteredPosts)
      {
        RegisteredPosts.Add(post.Key, post);
      }

      return post;
    }
    #endregion



    #endregion

    #region Analytics

    /// <summary>
    /// Static, so every instance and caller share the same lock object.
    /// </summary>
    public static object OomSaveLock = new object();

    /// <summary>
    /// Installs a new aggregated engine as AnalyticsEngine.Current, attaches a log listener, and
    /// adds a Google Analytics engine for the account. If StartEngine fails, the method returns
    /// before setting the initial view, and the aggregator stays current.
    /// </summary>
    private void StartAnalyticsEngine(ZoominAccount account)
    {
      // Create analytics engine
      var aggregator = new AggregatedAnalyticsEngine();
      AnalyticsEngine.Current = _analyticsaggr = aggregator;

      // Forward engine events to the vlog system
      _analyticslog = new AnalyticsVLogListener(aggregator);
      _analyticslog.StartListening();

      var acc = GetGoogleAnalyticsAccount(account);
      aggregator.AddEngine(new GoogleAnalyticsEngine(acc));
      if (!aggregator.StartEngine(GetAnalyticsProperties(acc.ClientID)))
        return;

      aggregator.CurrentView = "OutlookFolder";
    }

    /// <summary>
    /// OSVersion starts as the runtime version string and is replaced by the platform friendly name
    /// when one is available. The mail server type is set only for compatible accounts. Reading
    /// pane state comes from the first explorer, when there is one.
    /// </summary>
    private Vallenex.Core.Analytics.ZoominGoogleAnalyticsAccount GetGoogleAnalyticsAccount(ZoominAccount account)
    {
      var gaacc = new Vallenex.Core.Analytics.ZoominGoogleAnalyticsAccount(account.SmtpAddress);

      gaacc.OSVersion = Environment.OSVersion.VersionString;
      gaacc.OutlookVersion = OomApplication.Version.ToString();

      if(account.IsZoominCompatible)
        gaacc.MailServer = account.MailServerType;

      string friendlyname;
      if(Bratatra.Core.Helper.PlatformHelper.GetFriendlyName(out friendlyname))
        gaacc.OSVersion = friendlyname;

      var explorer = OomApplication.Explorers.Collection.FirstOrDefault();
      if(explorer != null)
        gaacc.ReadingPaneSettings = explorer.ReadingPaneVisibility.ToString();

      return gaacc;
    }

    /// <summary>
    /// The client id comes from the analytics account. The application name and version come from
    /// the executing assembly. The device model is set only when a platform friendly name exists.
    /// </summary>
    private AnalyticsProperties GetAnalyticsProperties(string userid)
    {
      var props = new AnalyticsProperties();
      props.SetProperty(AnalyticsProperty.ClientId, userid);
      var exeasm = Assembly.GetExecutingAssembly();
      var exeasmname = exeasm.GetName();
      props.SetProperty(AnalyticsProperty.ApplicationName, exeasmname.Name);
      props.SetProperty(AnalyticsProperty.ApplicationVersion, exeasmname.Version);

      string friendlyname;
      if(Bratatra.Core.Helper.PlatformHelper.GetFriendlyName(out friendlyname))
        props.SetProperty(AnalyticsProperty.DeviceModel, friendlyname);

      props.SetProperty(AnalyticsProperty.OperatingSystem, Environment.OSVersion.Version);
      
      props.SetProperty(AnalyticsProperty.UserLanguage, CultureInfo.CurrentUICulture.Name);
      return props;
    }

    /// <summary>
    /// The listener is stopped first, then the engines. AnalyticsEngine.Current is always cleared,
    /// even when no account was ever selected.
    /// </summary>
    private void StopAnalyticsEngine()
    {
      if (_analyticslog != null)
      {
        _analyticslog.StopListening();
        _analyticslog = null;
      }

      if (_analyticsaggr != null)
      {
        _analyticsaggr.StopAllEngine(true);
        _analyticsaggr = null;
      }

      AnalyticsEngine.Current = null;
    }

    /// <summary>
    /// Sends the account's stack, folder and mail counts. It then schedules itself again after
    /// AnalyticsStatsSpan, so the sends repeat until CancelAllPosts flags the pending post at
    /// shutdown.
    /// </summary>
    private void SendAnalyticsAccountStats(ZoominAccount account)
    {
      var stats = account.GetStats();

      GASettings.SendStatistic(AnalyticsEngine.Current, "Total Stack", "TotalStacks", stats.TotalStacks);
      GASettings.SendStatistic(AnalyticsEngine.Current, "Total Stack", "TotalVIPStacks", stats.TotalVIPStacks);
      GASettings.SendStatistic(AnalyticsEngine.Current, "Total Stack", "TotalCompanyStacks", stats.TotalCompanyStacks);
      GASettings.SendStatistic(AnalyticsEngine.Current, "Total Stack", "TotalAboutStacks", stats.TotalAboutStacks);
      GASettings.SendStatistic(AnalyticsEngine.Current, "Total Stack", "TotalFromAboutStacks", stats.TotalFromAboutStacks);
      GASettings.SendStatistic(AnalyticsEngine.Current, "Visible Stack", "VisiblePriorityStacks", stats.VisiblePriorityStacks);
      GASettings.SendStatistic(AnalyticsEngine.Current, "Visible Stack", "VisibleThinkStacks", stats.VisibleThinkStacks);
      GASettings.SendStatistic(AnalyticsEngine.Current, "Visible Stack", "VisibleDoneStacks", stats.VisibleDoneStacks);
      GASettings.SendStatistic(AnalyticsEngine.Current, "Visible Stack", "VisiblePriorityBootstrapStacks", stats.VisiblePriorityBootstrapStacks);
      GASettings.SendStatistic(AnalyticsEngine.Current, "Visible Stack", "VisiblePrioritySuggestStacks", stats.VisiblePrioritySuggestStacks);
      GASettings.SendStatistic(AnalyticsEngine.Current, "Visible Stack", "VisiblePriorityCustomStacks", stats.VisiblePriorityCustomStacks);
      GASettings.SendStatistic(AnalyticsEngine.Current, "Folder", "TotalFolders", stats.TotalFolders);
      GASettings.SendStatistic(AnalyticsEngine.Current, "EMail", "TotalEMails", stats.TotalEMails);
      GASettings.SendStatistic(AnalyticsEngine.Current, "EMail", "TotalVIPPriorityEMails", stats.TotalVIPPriorityEMails);
      GASettings.SendStatistic(AnalyticsEngine.Current, "EMail", "TotalCompanyPriorityEMails", stats.TotalCompanyPriorityEMails);
      GASettings.SendStatistic(AnalyticsEngine.Current, "EMail", "TotalAboutPriorityEMails", stats.TotalAboutPriorityEMails);
      GASettings.SendStatistic(AnalyticsEngine.Current, "EMail", "TotalFromAboutPriorityEMails", stats.TotalFromAboutPriorityEMails);

      DelayAddinThreadPost(delegate
      {
        SendAnalyticsAccountStats(account);
      }, ZoominSettings.AnalyticsStatsSpan);
    }

    /// <summary>
    /// Reports each incompatible account once. A temporary engine is used, identified by the first
    /// model account, because no aggregated engine exists yet. Each reported address is added to
    /// the stored set, and later calls skip addresses already in it.
    /// </summary>
    private void SendAnalyticsUnsupportedAccounts()
    {
      var acc = ZoominModel.Accounts.FirstOrDefault();
      if (acc == null)
        return; // should never happen

      var unsupportedset = ZoominSettings.AnalyticsUnsupportedAccounts;

      var gaacc = GetGoogleAnalyticsAccount(acc);
      var engine = new GoogleAnalyticsEngine(gaacc);
      if (!engine.StartEngine(GetAnalyticsProperties(gaacc.ClientID)))
        return;

      foreach (var macc in ZoominModel.Accounts)
      {
        if (macc.IsZoominCompatible || unsupportedset.Contains(macc.SmtpAddress))
          continue;

        var cachestatus = macc.IsCachedMode ? "CachedMode" : "UncachedMode";
        var label = string.Format("{0} {1}", macc.MailServerType, cachestatus);

        // The label is the mail server type followed by CachedMode or UncachedMode.
        GASettings.SendUnsupportedAccount(engine, label);
        unsupportedset.AddString(macc.SmtpAddress);
      }

      ZoominSettings.AnalyticsUnsupportedAccounts = unsupportedset;
      engine.StopEngine();
    }
    #endregion
  }
}
