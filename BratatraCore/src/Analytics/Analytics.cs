/*
 * Provides a pluggable analytics layer in which a single engine, reached through
 * AnalyticsEngine.Current, accepts events, timers, checkpoints, log entries and metrics. The base
 * class gates every send on a started state, and subclasses do the work in the On* overrides.
 * AggregatedAnalyticsEngine fans each call out to a list of child engines. GoogleAnalyticsEngine
 * turns each item into a list of Measurement Protocol parameters and queues it; a background
 * thread then posts each queued item as a form body and sends keep-alive hits when the queue has
 * been idle. AnalyticsVLogListener bridges selected log entries into an engine.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Bratatra.Core;
using Bratatra.Core.Helper;
using Bratatra.Core.Log;

namespace Bratatra.Core.Analytics
{
    /// <summary>
    /// Base engine whose public methods check state and delegate to virtual hooks. The defaults
    /// accept start, stop and view changes but report every send as not handled.
    /// </summary>
    public class AnalyticsEngine
    {
        /// <summary>
        /// Shared engine reached through Current, which replaces null with a void engine.
        /// </summary>
        private static AnalyticsEngine _current;
        /// <summary>
        /// Non-null exactly while the engine is started; IsStarted reads nothing else.
        /// </summary>
        private AnalyticsProperties _props;
        private string _view;

        public AnalyticsEngine()
        {
        }
        
        #region Accessor
        public static AnalyticsEngine Current
        {
            // Reads never return null: a missing or null-assigned engine is replaced on the next
            // read by a fresh VoidAnalyticsEngine. That engine inherits the default hooks, so its
            // sends return false.
            get { return _current ?? (_current = new VoidAnalyticsEngine()); } set { _current = value; }
        }

        public AnalyticsProperties Properties
        {
            get { return _props; }
        }
        
        public bool IsStarted
        {
            get { return (_props != null); }
        }

        public string CurrentView
        {
            get { return _view; }
            set
            {
                // Assigning the same view again does nothing, so OnViewChanged runs only on an
                // actual change.
                if (_view == value) return;
                _view = value;
                OnViewChanged(value);
            }
        }
        #endregion

        #region Public Function
        /// <summary>
        /// Returns false if the engine is already started or if OnStartEngine fails; in the second
        /// case the properties are cleared again. Passing null props leaves IsStarted false even
        /// when the hook succeeds.
        /// </summary>
        public bool StartEngine(AnalyticsProperties props)
        {
            if (IsStarted)
                return false;
            
            // Properties are stored before the hook runs so that overrides can read Properties
            // while starting.
            _props = props;
            if (OnStartEngine())
                return true;

            _props = null;
            return false;
        }

        public bool StopEngine()
        {
            if (!IsStarted)
                return false;

            // The hook runs while Properties is still set, so an override can still build and
            // queue final hits before the engine counts as stopped.
            OnStopEngine();
            // The hook's return value is ignored; after this line the engine is stopped.
            _props = null;

            return true;
        }

        /// <summary>
        /// Like the other Send overloads, returns false without calling the hook when the engine is
        /// not started. Otherwise it returns whatever the hook reports.
        /// </summary>
        public bool Send(VLogEntry entry)
        {
            if (!IsStarted)
                return false;

            return OnSend(entry);
        }

        public bool Send(AnalyticsEvent evt)
        {
            if (!IsStarted)
                return false;

            return OnSend(evt);
        }

        public bool Send(AnalyticsMetric metric)
        {
            if (!IsStarted)
                return false;

            return OnSend(metric);
        }

        public bool Send(AnalyticsCheckPoint checkpoint)
        {
            if (!IsStarted)
                return false;

            return OnSend(checkpoint);
        }

        public bool Send(AnalyticsTimer timer)
        {
            if (!IsStarted)
                return false;

            return OnSend(timer);
        }
        #endregion

        #region Virtual Function
        protected virtual bool OnStartEngine()
        {
            return true;
        }

        protected virtual bool OnStopEngine()
        {
            return true;
        }

        protected virtual bool OnViewChanged(string view)
        {
            return true;
        }

        protected virtual bool OnSend(VLogEntry entry)
        {
            return false;
        }

        protected virtual bool OnSend(AnalyticsEvent evt)
        {
            return false;
        }

        protected virtual bool OnSend(AnalyticsMetric metric)
        {
            return false;
        }

        protected virtual bool OnSend(AnalyticsCheckPoint checkpoint)
        {
            return false;
        }

        protected virtual bool OnSend(AnalyticsTimer timer)
        {
            return false;
        }
        #endregion
    }

    /// <summary>
    /// Forwards start, stop, view changes and sends to each engine in its list, all under one lock.
    /// Every forwarding hook returns true whatever the children report.
    /// </summary>
    public class AggregatedAnalyticsEngine : AnalyticsEngine
    {
        #region Data Member
        /// <summary>
        /// Child engines; read and changed only while SyncLock is held.
        /// </summary>
        private AnalyticsEngines Engines = new AnalyticsEngines();
        private object SyncLock = new object();
        #endregion

        #region Constructor
        public AggregatedAnalyticsEngine()
        {
        }
        #endregion

        #region Engine Management
        /// <summary>
        /// Rejects null and engines already in the list. The new engine inherits the aggregate's
        /// current view but is not started by this call.
        /// </summary>
        public bool AddEngine(AnalyticsEngine engine)
        {
            lock (SyncLock)
            {
                if (engine == null)
                    return false;

                if (Engines.Contains(engine))
                    return false;

                Engines.Add(engine);
                engine.CurrentView = CurrentView;
                return true;
            }
        }

        /// <summary>
        /// Returns true for any non-null engine, whether or not it was in the list. The removed
        /// engine is not stopped.
        /// </summary>
        public bool RemoveEngine(AnalyticsEngine engine)
        {
            lock (SyncLock)
            {
                if (engine == null)
                    return false;

                Engines.Remove(engine);
                return true;
            }
        }

        /// <summary>
        /// Stops every child but not the aggregate itself. With clear set, it also empties the
        /// list.
        /// </summary>
        public bool StopAllEngine(bool clear)
        {
            lock (SyncLock)
            {
                foreach (AnalyticsEngine en in Engines)
                    en.StopEngine();

                if (clear)
                    Engines.Clear();

                return true;
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Starts each child with the aggregate's own properties; a child that is already started
        /// returns false, and that result is ignored.
        /// </summary>
        protected override bool OnStartEngine()
        {
            lock (SyncLock)
            {
                foreach (AnalyticsEngine en in Engines)
                    en.StartEngine(Properties);

                return true;
            }
        }

        protected override bool OnStopEngine()
        {
            lock (SyncLock)
            {
                foreach (AnalyticsEngine en in Engines)
                    en.StopEngine();

                return true;
            }
        }

        /// <summary>
        /// Pushes the new view to every child; each child's own setter skips the change if that
        /// child already has this view.
        /// </summary>
        protected override bool OnViewChanged(string view)
        {
            lock (SyncLock)
            {
                foreach (AnalyticsEngine en in Engines)
                    en.CurrentView = view;

                return true;
            }
        }

        /// <summary>
        /// Each child's Send checks that child's own started state, so stopped children silently
        /// skip the item.
        /// </summary>
        protected override bool OnSend(VLogEntry entry)
        {
            lock (SyncLock)
            {
                foreach (AnalyticsEngine en in Engines)
                    en.Send(entry);

                return true;
            }
        }

        protected override bool OnSend(AnalyticsEvent evt)
        {
            lock (SyncLock)
            {
                foreach (AnalyticsEngine en in Engines)
                    en.Send(evt);

                return true;
            }
        }

        protected override bool OnSend(AnalyticsMetric metric)
        {
            lock (SyncLock)
            {
                foreach (AnalyticsEngine en in Engines)
                    en.Send(metric);

                return true;
            }
        }

        protected override bool OnSend(AnalyticsCheckPoint checkpoint)
        {
            lock (SyncLock)
            {
                foreach (AnalyticsEngine en in Engines)
                    en.Send(checkpoint);

                return true;
            }
        }

        protected override bool OnSend(AnalyticsTimer timer)
        {
            lock (SyncLock)
            {
                foreach (AnalyticsEngine en in Engines)
                    en.Send(timer);

                return true;
            }
        }
        #endregion
    }

    /// <summary>
    /// Category, action, label and value describing one user or system event; the constants are the
    /// values used for category and action.
    /// </summary>
    public class AnalyticsEvent
    {
        #region Constant
        public const string BackEndCategory = "BackEnd";
        public const string FrontEndCategory = "FrontEnd";
        public const string CheckpointCategory = "Checkpoint";

        public const string ClickedAction = "Clicked";
        public const string OpenedAction = "Opened";
        public const string ClosedAction = "Closed";
        public const string PassedAction = "Passed";
        public const string DetectedAction = "Detected";
        public const string ReportedAction = "Reported";
        #endregion

        #region Data Member
        private string _category;
        private string _action;
        private string _label;
        /// <summary>
        /// GoogleAnalyticsEngine omits the value parameter when this is 0, so 0 and "no value" look
        /// the same to it.
        /// </summary>
        private int _value;
        #endregion

        #region Constructor
        public AnalyticsEvent()
        {
        }

        public AnalyticsEvent(string category, string action, string label, int value)
        {
            _category = category;
            _action = action;
            _label = label;
            _value = value;
        }

        public AnalyticsEvent(string category, string action, string label)
            : this(category, action, label, 0)
        {
        }

        public AnalyticsEvent(string category, string action)
            : this(category, action, null, 0)
        {
        }
        #endregion

        #region Accessor
        public string Category
        {
            get { return _category; }
            set { _category = value; }
        }

        public string Action
        {
            get { return _action; }
            set { _action = value; }
        }

        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        public int Value
        {
            get { return _value; }
            set { _value = value; }
        }
        #endregion
    }
    
    /// <summary>
    /// A named point reached in the program, with optional name/value arguments.
    /// </summary>
    public class AnalyticsCheckPoint
    {
        #region Data Member
        private AnalyticsArgs _args;
        #endregion

        #region Constructor
        public AnalyticsCheckPoint()
        {
        }

        public AnalyticsCheckPoint(string name, AnalyticsArgs args)
        {
            Name = name;
            Args = args;
        }
        #endregion

        #region Accessor
        public string Name
        {
            get; set;
        }

        public AnalyticsArgs Args
        {
            get { return _args; }
            set { _args = value; }
        }
        #endregion

        /// <summary>
        /// Builds a checkpoint without arguments and sends it through the shared engine. The result
        /// is dropped, so nothing shows whether the engine accepted it.
        /// </summary>
        public static void Send(string checkpoint)
        {
            AnalyticsCheckPoint checkPoint = new AnalyticsCheckPoint(checkpoint, null);
            AnalyticsEngine.Current.Send(checkPoint);
        }

        /// <summary>
        /// Reads args as alternating name and value, e.g. ("step", 2, "ok", true) gives the pairs
        /// step=2 and ok=True. Each element is converted with ToString, so the list must have an
        /// even length and no null entries.
        /// </summary>
        public static void Send(string checkpoint, params object[] args)
        {
            AnalyticsArgs aargs = new AnalyticsArgs();
            for (int i = 0; i < args.Length; i += 2)
            {
                String argn = args[i].ToString();
                String argv = args[i + 1].ToString();
                aargs.Add(new AnalyticsArg(argn, argv));
            }
            AnalyticsCheckPoint checkPoint = new AnalyticsCheckPoint(checkpoint, aargs);
            AnalyticsEngine.Current.Send(checkPoint);
        }
    }

    public class AnalyticsEngines : List<AnalyticsEngine>
    {
        #region Constructor
        public AnalyticsEngines()
        {
        }
        #endregion
    }

    /// <summary>
    /// Engine settings keyed by AnalyticsProperty, with every value stored as text.
    /// </summary>
    public class AnalyticsProperties : Dictionary<AnalyticsProperty, string>
    {
        /// <summary>
        /// Returns null when the key is absent rather than throwing the way the indexer does.
        /// </summary>
        public string GetProperty(AnalyticsProperty property)
        {
            string value;
            if (!TryGetValue(property, out value))
                return null;

            return value;
        }

        /// <summary>
        /// A null value is refused and returns false. Any other value overwrites an existing entry
        /// with its ToString form.
        /// </summary>
        public bool SetProperty(AnalyticsProperty property, object value)
        {
            if (value == null)
                return false;

            this[property] = value.ToString();
            return true;
        }
    }

    /// <summary>
    /// Log listener that forwards selected entries to an engine's log-entry Send.
    /// </summary>
    public class AnalyticsVLogListener : VLogListener
    {
        #region Data Member
        private AnalyticsEngine _engine;
        private VLogFormatter _fmt;
        #endregion

        #region Constructor
        public AnalyticsVLogListener(AnalyticsEngine engine)
        {
            _engine = engine;
        }
        #endregion

        #region Accessor
        public AnalyticsEngine Engine
        {
            get { return _engine; }
        }

        public VLogFormatter Formatter
        {
            get { return _fmt ?? (_fmt = new StandardVLogFormatter()); }
            set { _fmt = value; }
        }
        #endregion
        
        #region Overrides
        /// <summary>
        /// Overrides the base filter without calling it, so UserFilters is not consulted here. An
        /// entry passes when its Type is UnhandledException, its level is Error, or its options
        /// carry the Analytics flag.
        /// </summary>
        protected override bool FilterEntry(VLogEntry entry)
        {
            if (_engine == null)
                return false;

            if (entry.Type == typeof(UnhandledException))
                return true;

            if (entry.Level == VLogLevel.Error)
                return true;

            if ((entry.Options & VLogOpt.Analytics) == VLogOpt.Analytics)
                return true;
            
            return false;
        }

        protected override void LogEntry(VLogEntry entry)
        {
            if (_engine == null)
                return;

            // The engine's started check still applies, so entries logged before start or after
            // stop are dropped.
            _engine.Send(entry);
        }
        #endregion
    }

    /// <summary>
    /// A measured duration with a category and label, sent as a timing hit.
    /// </summary>
    public class AnalyticsTimer
    {
        #region Constant
        public const string BackEndCategory = "BackEnd";
        public const string FrontEndCategory = "FrontEnd";
        #endregion

        #region Data Member
        private string _category;
        private string _label;
        private TimeSpan _span;
        #endregion

        #region Constructor
        public AnalyticsTimer()
        {
        }

        public AnalyticsTimer(string category, string label, TimeSpan span)
        {
            _category = category;
            _label = label;
            _span = span;
        }
        #endregion

        #region Accessor
        public string Category
        {
            get { return _category; }
            set { _category = value; }
        }

        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }
        
        public TimeSpan Span
        {
            get { return _span; }
            set { _span = value; }
        }
        #endregion
    }

    /// <summary>
    /// One queued hit: its parameters plus the moment it was created. GoogleAnalyticsEngine uses
    /// that moment to compute the queue time when the hit is finally posted.
    /// </summary>
    public class GoogleAnalyticsPost
    {
        #region Data Member
        private AnalyticsArgs _args;
        /// <summary>
        /// Captured at construction, which for queued hits is the moment PostQueue runs.
        /// </summary>
        private DateTime _dt = DateTime.Now;
        #endregion

        #region Constructor
        public GoogleAnalyticsPost(AnalyticsArgs args)
        {
            _args = args;
        }
        #endregion

        #region Accessor
        public DateTime DateTime
        {
            get { return _dt; }
        }

        public AnalyticsArgs Args
        {
            get { return _args; }
        }
        #endregion
    }

    /// <summary>
    /// A custom dimension slot and its value. Index becomes part of the parameter name, e.g. index
    /// 3 gives "cd3".
    /// </summary>
    public class GoogleAnalyticsDimension
    {
        #region Constructor
        public GoogleAnalyticsDimension(int index, string value)
        {
            Index = index;
            Value = value;
        }
        #endregion

        #region Accessor
        public int Index
        {
            get; set;
        }

        public string Value
        {
            get; set;
        }
        #endregion
    }

    /// <summary>
    /// Supplies the account-specific data GoogleAnalyticsEngine needs: tracking ID, optional
    /// user-agent override, and the custom dimensions added once per session and on every hit.
    /// </summary>
    public abstract class GoogleAnalyticsAccount
    {
        #region Abstracts
        public abstract string GetTrackingID();

        public abstract string GetUserAgentOverride();
        
        public abstract IEnumerable<GoogleAnalyticsDimension> EnumPerSessionDimension();

        public abstract IEnumerable<GoogleAnalyticsDimension> EnumPerHitDimension();
        #endregion
    }

    /// <summary>
    /// Builds Measurement Protocol hits and hands them to a background thread through a concurrent
    /// queue. Callers therefore never wait on the network, except during stop, when leftover hits
    /// are posted on the calling thread.
    /// </summary>
    public class GoogleAnalyticsEngine : AnalyticsEngine
    {
        #region Constant
        /// <summary>
        /// The collect URL hits are posted to; a setting so another collector can take them.
        /// </summary>
        public static string EndPointURL = "http://www.google-analytics.com/collect";
        private const string SSLEndPointURL = "https://ssl.google-analytics.com/collect";

        private const string ProtocolVersionParam = "v";
        private const string TrackingIDParam = "tid";
        private const string HitTypeParam = "t";
        private const string ClientIDParam = "cid";
        private const string UserIDParam = "uid";
        private const string SessionControlParam = "sc";
        private const string UserLanguageParam = "ul";
        private const string QueueTimeParam = "qt";
        private const string NonInteractionParam = "ni";
        private const string UserAgentParam = "ua";
        private const string NameAppParam = "an";
        private const string VersionAppParam = "av";
        private const string CategoryEventParam = "ec";
        private const string ActionEventParam = "ea";
        private const string LabelEventParam = "el";
        private const string ValueEventParam = "ev";
        private const string DescriptionContentParam = "cd";
        private const string DescriptionExceptionParam = "exd";
        private const string IsFatalExceptionParam = "exf";
        private const string CategoryTimingParam = "utc";
        private const string VariableTimingParam = "utv";
        private const string TimeTimingParam = "utt";
        private const string LabelTimingParam = "utl";

        /// <summary>
        /// Shares the prefix "cd" with DescriptionContentParam; dimension names add the index after
        /// it (cd1, cd2, ...), while the bare "cd" carries the view name.
        /// </summary>
        private const string CustomDimensionParam = "cd";
        private const string CustomMetricParam = "cm";

        private const string PageViewHitType = "pageview";
        private const string AppViewHitType = "appview";
        private const string EventHitType = "event";
        private const string TransactionHitType = "transaction";
        private const string ItemHitType = "item";
        private const string SocialHitType = "social";
        private const string ExceptionHitType = "exception";
        private const string TimingHitType = "timing";

        private const string StartSessionControl = "start";
        private const string EndSessionControl = "end";
        
        private const string SystemEventCategory = "System";
        private const string MetricEventAction = "Metric";
        private const string KeepAliveEventAction = "KeepAlive";
        private const string SessionEventAction = "Session";
        #endregion

        #region Data Member
        private GoogleAnalyticsAccount _account;
        /// <summary>
        /// Last view seen, kept even while stopped so that later hits carry it.
        /// </summary>
        private string _view;
        private VLogFormatter _formatter;
        private Thread _postthread;
        private ConcurrentQueue<GoogleAnalyticsPost> _posts = new ConcurrentQueue<GoogleAnalyticsPost>();
        /// <summary>
        /// Idle time after which the post thread sends a keep-alive event; it starts at one minute.
        /// </summary>
        private TimeSpan _kaspan = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Signalled by OnStopEngine to end the post thread's loop; reset on each start so the
        /// engine can be restarted.
        /// </summary>
        private ManualResetEvent _stopevt= new ManualResetEvent(false);
        #endregion

        #region Constructor
        public GoogleAnalyticsEngine(GoogleAnalyticsAccount account)
        {
            _account = account;
        }
        #endregion

        #region Accessor
        public GoogleAnalyticsAccount Account
        {
            get { return _account; }
        }

        public VLogFormatter Formatter
        {
            get { return _formatter ?? (_formatter = new StandardVLogFormatter()); }
            set { _formatter = value; }
        }
        
        public ConcurrentQueue<GoogleAnalyticsPost> Posts
        {
            get { return _posts; }
        }

        private TimeSpan KeepAliveSpan
        {
            get { return _kaspan; }
            set
            {
                // Values under one minute are ignored, keeping the previous span.
                if (value.TotalMinutes < 1)
                    return;

                _kaspan = value;
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Refuses to start without properties. It starts the post thread first, then queues a
        /// session-start event that carries the per-session dimensions. That event is the first hit
        /// the thread sends.
        /// </summary>
        protected override bool OnStartEngine()
        {
            if (Properties == null)
                return false;

            _stopevt.Reset();
            _postthread = new Thread(() => AsyncPost());
            _postthread.IsBackground = true;
            _postthread.Name = "GoogleAnalytics Post Thread";
            _postthread.Start();

            AnalyticsArgs args = CreateAnalyticsArgs(EventHitType);
            args.Add(CategoryEventParam, SystemEventCategory);
            args.Add(ActionEventParam, SessionEventAction);
            args.Add(SessionControlParam, StartSessionControl);
            SetDimensionValues(args, _account.EnumPerSessionDimension());

            PostQueue(args);
            return base.OnStartEngine();
        }

        /// <summary>
        /// Queues the session-end event, signals the thread, and waits up to three seconds for it
        /// to exit. Whatever is still queued is then posted synchronously on the calling thread, so
        /// stop can block on network calls.
        /// </summary>
        protected override bool OnStopEngine()
        {
            AnalyticsArgs args = CreateAnalyticsArgs(EventHitType);
            args.Add(CategoryEventParam, SystemEventCategory);
            args.Add(ActionEventParam, SessionEventAction);
            args.Add(SessionControlParam, EndSessionControl);
            PostQueue(args);
            
            _stopevt.Set();
            if (_postthread != null)
            {
                _postthread.Join(TimeSpan.FromSeconds(3));
                _postthread = null;
            }

            GoogleAnalyticsPost post;
            while (Posts.TryDequeue(out post))
                Post(post);

            return base.OnStopEngine();
        }

        /// <summary>
        /// The view is stored first so that later hits pick it up. An app-view hit is queued only
        /// while started.
        /// </summary>
        protected override bool OnViewChanged(string view)
        {
            _view = view;
            if (!IsStarted)
                return false;

            AnalyticsArgs args = CreateAnalyticsArgs(AppViewHitType);
            return PostQueue(args);
        }

        protected override bool OnSend(VLogEntry entry)
        {
            if (entry == null)
                return false;
            
            // The log entry is reported as an exception hit whose description is the formatted
            // entry cut to 150 characters, e.g. a 200-character text keeps its first 150.
            AnalyticsArgs args = CreateAnalyticsArgs(ExceptionHitType);
            int maxdesc = 150;
            string desc = Formatter.FormatEntry(entry);
            if (desc.Length > maxdesc)
                desc = desc.Substring(0, maxdesc);
            args.Add(DescriptionExceptionParam, desc);
            // Only entries typed as UnhandledException are flagged as fatal.
            if (entry.Type == typeof(UnhandledException))
                args.Add(IsFatalExceptionParam, "1");

            return PostQueue(args);
        }

        protected override bool OnSend(AnalyticsEvent evt)
        {
            // Category and action must both be non-empty, or nothing is queued and false is
            // returned.
            if (string.IsNullOrEmpty(evt.Category) || string.IsNullOrEmpty(evt.Action))
                return false;
            
            AnalyticsArgs args = CreateAnalyticsArgs(EventHitType);
            args.Add(CategoryEventParam, evt.Category);
            args.Add(ActionEventParam, evt.Action);
            if (!string.IsNullOrEmpty(evt.Label))
                args.Add(LabelEventParam, evt.Label);
            if (evt.Value != 0)
                args.Add(ValueEventParam, evt.Value.ToString());

            return PostQueue(args);
        }

        /// <summary>
        /// Metrics are not turned into hits; this engine reports them as not handled.
        /// </summary>
        protected override bool OnSend(AnalyticsMetric metric)
        {
            return false;
        }

        /// <summary>
        /// Sends the checkpoint as a Checkpoint/Passed event labelled with its name. Its Args are
        /// not included in the hit. The event goes through the public Send, so the started check
        /// runs again.
        /// </summary>
        protected override bool OnSend(AnalyticsCheckPoint checkpoint)
        {
            AnalyticsEvent ev = new AnalyticsEvent();
            ev.Category = AnalyticsEvent.CheckpointCategory;
            ev.Action = AnalyticsEvent.PassedAction;
            ev.Label = checkpoint.Name;
            return Send(ev);
        }

        protected override bool OnSend(AnalyticsTimer timer)
        {
            if (timer == null || string.IsNullOrEmpty(timer.Category))
                return false;

            AnalyticsArgs args = CreateAnalyticsArgs(TimingHitType);
            args.Add(CategoryTimingParam, timer.Category);
            if (!string.IsNullOrEmpty(timer.Label))
                args.Add(LabelTimingParam, timer.Label);
            // The time is sent as whole milliseconds using Math.Round's default rounding to even,
            // e.g. 1.2345 s = 1234.5 ms gives 1234.
            args.Add(TimeTimingParam, Math.Round(timer.Span.TotalMilliseconds).ToString());

            return PostQueue(args);
        }
        #endregion

        #region Post Operations
        /// <summary>
        /// Every hit starts from the same fields: hit type, protocol version 1, tracking ID and the
        /// current view if any. It then adds each set property that has a mapped parameter (in enum
        /// order), the optional user-agent override, and the per-hit dimensions.
        /// </summary>
        private AnalyticsArgs CreateAnalyticsArgs(string hittype)
        {
            AnalyticsArgs args = new AnalyticsArgs();
            args.Add(HitTypeParam, hittype);
            args.Add(ProtocolVersionParam, "1");
            args.Add(TrackingIDParam, _account.GetTrackingID());

            if (!string.IsNullOrEmpty(_view))
                args.Add(DescriptionContentParam, _view);

            foreach (AnalyticsProperty prop in Enum.GetValues(typeof(AnalyticsProperty)))
            {
                // Properties is read without a null check, so this must only run while the engine
                // holds properties.
                string value = Properties.GetProperty(prop);
                if (value == null)
                    continue;

                string nameparam = ResolveParamName(prop);
                if (string.IsNullOrEmpty(nameparam))
                    continue;
                    
                args.Add(nameparam, value);
            }

            string uaoverride = _account.GetUserAgentOverride();
            if (!string.IsNullOrEmpty(uaoverride))
                args.Add(UserAgentParam, uaoverride);

            SetDimensionValues(args, _account.EnumPerHitDimension());
            return args;
        }

        private void SetDimensionValues(AnalyticsArgs args, IEnumerable<GoogleAnalyticsDimension> dims)
        {
            foreach (var dim in dims)
            {
                string paramname = string.Format("{0}{1}", CustomDimensionParam, dim.Index);
                args.Add(paramname, dim.Value);
            }
        }

        /// <summary>
        /// Properties without a mapping return null and are left out of hits.
        /// AppName/ApplicationName, AppVersion/ApplicationVersion and Language/UserLanguage each
        /// map to the same parameter.
        /// </summary>
        private string ResolveParamName(AnalyticsProperty property)
        {
            switch (property)
            {
                case AnalyticsProperty.AppName:
                case AnalyticsProperty.ApplicationName:
                    return NameAppParam;
                case AnalyticsProperty.AppVersion:
                case AnalyticsProperty.ApplicationVersion:
                    return VersionAppParam;
                case AnalyticsProperty.User:
                    return UserIDParam;
                case AnalyticsProperty.ClientId:
                    return ClientIDParam;
                case AnalyticsProperty.Language:
                case AnalyticsProperty.UserLanguage:
                    return UserLanguageParam;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only enqueues; the post thread or OnStopEngine does the network work later.
        /// </summary>
        private bool PostQueue(AnalyticsArgs args)
        {
            _posts.Enqueue(new GoogleAnalyticsPost(args));
            return true;
        }

        /// <summary>
        /// Background loop that drains the queue, posting each hit and noting the time of the last
        /// post. If nothing has been posted for KeepAliveSpan, it posts a keep-alive event directly
        /// without queueing it. It then waits up to 10 ms on the stop event and exits once that
        /// event is set.
        /// </summary>
        private void AsyncPost()
        {
            // The idle clock starts at thread start, so the first keep-alive comes one span after
            // start if no hits arrive.
            DateTime lastpost = DateTime.Now;
            do
            {
                GoogleAnalyticsPost post;
                while (Posts.TryDequeue(out post))
                {
                    Post(post);
                    lastpost = DateTime.Now;
                }

                TimeSpan lastspan = DateTime.Now - lastpost;
                if (lastspan >= KeepAliveSpan)
                {
                    AnalyticsArgs args = CreateAnalyticsArgs(EventHitType);
                    args.Add(CategoryEventParam, SystemEventCategory);
                    args.Add(ActionEventParam, KeepAliveEventAction);
                    Post(args);
                    lastpost = DateTime.Now;
                }
            } while (!_stopevt.WaitOne(TimeSpan.FromMilliseconds(10)));
        }

        private bool Post(GoogleAnalyticsPost post)
        {
            // Adds the queue time as the rounded milliseconds since the post was created, e.g. a
            // hit created 250 ms before sending gets qt=250. A zero or negative difference adds
            // nothing.
            TimeSpan span = DateTime.Now - post.DateTime;
            double diff = span.TotalMilliseconds;
            if (diff > 0)
                post.Args.Add(QueueTimeParam, Math.Round(diff).ToString());

            return Post(post.Args);
        }

        /// <summary>
        /// Sends the body as a POST to EndPointURL and disposes the response unread. Any exception
        /// is caught and discarded, so a failed hit is lost without retry and the method returns
        /// true either way.
        /// </summary>
        private bool Post(AnalyticsArgs args)
        {
            try
            {
                HttpWebRequest req = WebRequest.Create(EndPointURL) as HttpWebRequest;
                req.Method = "POST";
            
                string body = BuildBody(args);
                VLog.Debug(typeof(GoogleAnalyticsEngine), "Posting: {0}", body);
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                Stream requestStream = req.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();

                using (WebResponse resp = req.GetResponse())
                { }
            }
            catch (Exception x) { ObjectHelper.NOOP(x); }

            return true;
        }

        /// <summary>
        /// Joins the parameters in list order as "&amp;name=value", percent-encoding only the
        /// values. For example, t=event and v=1 give "&amp;t=event&amp;v=1", with a leading
        /// ampersand.
        /// </summary>
        private string BuildBody(AnalyticsArgs args)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var arg in args)
            {
                string name = arg.Name;
                string value = Uri.EscapeDataString(arg.Value);
                sb.Append(string.Format("&{0}={1}", name, value));
            }

            return sb.ToString();
        }
        #endregion
    }

    /// <summary>
    /// Engine with no overrides: it starts and stops but reports every send as not handled. Current
    /// falls back to it when no engine is set.
    /// </summary>
    public class VoidAnalyticsEngine : AnalyticsEngine
    {
    }
}
