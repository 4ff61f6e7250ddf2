/*
 * A WPF window that shows log entries live, on a UI thread of its own. CreateLogViewer starts a
 * background STA thread that builds the window, shows it, signals the caller and then pumps that
 * thread's dispatcher. VLog.LogEntryLogged can fire on any thread, so each entry is marshaled
 * through the captured dispatcher before it is appended to Entries. EntriesView filters those
 * entries through Filters.FilterEntry and is refreshed whenever a filter property changes. The
 * filters are loaded lazily from an XAML file in the user directory and written back by
 * SaveFiltersCommand, while Save As writes every entry as text.
 */
namespace BelvoNor.ZoominDebug
{
    using Microsoft.Win32;

    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using System.Xml.Serialization;

    using Bratatra.Core.Log;
    using Bratatra.Core.Helper;
    using Bratatra.Core.Collection;
    using CollectionItemPropertyChangedEventArgs = Bratatra.Core.CollectionItemPropertyChangedEventArgs;

    using BelvoNor.Helpers;
    using BelvoNor.Helpers.WPF;

    /// <summary>
    /// Interaction logic for LogViewWindow.xaml
    /// </summary>
    public partial class LogViewWindow : Window
    {
        private Dispatcher          _dispatcher;
        private VLogEntries         _entries;
        private CollectionViewSource _cvs;
        private VLogUserFilter      _flts;
        private DelegateCommand     _saveflts;

        public LogViewWindow()
        {
            this.InitializeComponent();

            // The constructor runs on the thread that owns the window, so this is that thread's
            // dispatcher. HandleLogEntries needs it because log events may be raised on other
            // threads.
            _dispatcher     = Dispatcher.CurrentDispatcher;
            
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, this.ExecuteDeleteCommand));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, this.ExecuteSaveAsCommand));

            // VLog.LogEntryLogged is a static event and keeps this window reachable until OnClosed
            // removes the handler. Reading Filters on the next lines is what first loads the
            // filters from file.
            VLog.LogEntryLogged += new EventHandler<VLogEntry>(this.HandleLogEntries);
            this.Filters        .PropertyChanged += new PropertyChangedEventHandler(this.Filters_PropertyChanged);
            this.Filters.LevelFilter.PropertyChanged += new PropertyChangedEventHandler(this.LevelFilter_PropertyChanged);
            this.Filters.TypeFilters.CollectionItemPropertyChanged += new EventHandler<CollectionItemPropertyChangedEventArgs>(this.TypeFilters_CollectionItemPropertyChanged);
        }

        /// <summary>
        /// Get the log entries used by the log view.
        /// </summary>
        public VLogEntries Entries
        {
            get
            {
                if (_entries == null)
                    _entries = new VLogEntries();
                return _entries;
            }
        }

        /// <summary>
        /// Get the view source used for displaying the log entries.
        /// </summary>
        public CollectionViewSource EntriesView
        {
            get
            {
                if (_cvs == null)
                {
                    // The Filter handler decides each item's visibility. Source is bound to this
                    // window's Entries property by path rather than assigned.
                    _cvs        = new CollectionViewSource();
                    _cvs.Filter += this.HandleEntryFilter;

                    var         entriesBinding = new Binding("Entries");
                    entriesBinding.Source = this;

                    BindingOperations.SetBinding(_cvs, CollectionViewSource.SourceProperty, entriesBinding);

                }
                return _cvs;
            }
        }

        public VLogUserFilter Filters
        {
            get
            {
                if (_flts == null)
                {
                    // load filter from file.
                    _flts = XamlHelper.Load<VLogUserFilter> (this.FilterFile);  
                    // When loading yields null, default filters are used instead.
                    if (_flts == null)
                        _flts = new VLogUserFilter();
                }
                return _flts;
            }
        }

        public FileInfo FilterFile
        {
            get
            {
                DirectoryInfo userdir = ZoominSettings.RootUserDirectory;
                // With no user root directory there is no filter file, and null is passed on to
                // XamlHelper.Load and XamlHelper.Save.
                if (userdir == null)
                    return null;

                string filename = System.IO.Path.Combine(userdir.FullName, "LogViewerFilters.xaml");
                return new FileInfo(filename);   
            }
        }

        /// <summary>
        /// Launches the log viewer.
        /// </summary>
        public static void CreateLogViewer()
        {
            // The caller blocks on this event until the window has been shown on the new thread.
            using (var evt = new ManualResetEvent(false))
            {
                var     thd = new Thread(() => 
                                        { 
                                            var window = new LogViewWindow(); 
                                            window.Show();
                                            evt.Set();
                                            // Dispatcher.Run keeps the thread in this window's
                                            // message loop for as long as its dispatcher runs.
                                            Dispatcher.Run();
                                            ObjectHelper.NOOP(null); 
                                        });
                // WPF windows require an STA thread.
                thd.SetApartmentState(ApartmentState.STA);
                // As a background thread, it does not keep the process alive once the foreground
                // threads end.
                thd.IsBackground = true;
                thd.Start();
                
                evt.WaitOne();
            } 
        }

        /// <summary>
        /// Handles new log entries being added.
        /// </summary>
        private void HandleLogEntries(object sender, VLogEntry entry)
        {
            ObjectHelper.NOOP(entry);

            _dispatcher.BeginInvoke(new Action(delegate 
            {
                var     filter = this.Filters.GetTypeFilter(entry.Type);
                // This is computed before the Add, so it reflects the old list. For example, with
                // 5 visible items and SelectedIndex 4 (or nothing selected), it is true, and the
                // list follows the new entry. With SelectedIndex 2, the user's place is kept.
                // Items counts the filtered view, not every entry.
                bool    isatend = this.xm_list.SelectedIndex < 0 || this.xm_list.SelectedIndex == this.xm_list.Items.Count - 1;
                this.Entries.Add(entry);

                if (isatend)
                {
                    this.xm_list.UnselectAll();
                    this.xm_list.ScrollIntoView(entry);
                }
            }));
        }

        /// <summary>
        /// Filter for what shows up in the list view.
        /// </summary>
        private void HandleEntryFilter(object sender, FilterEventArgs args)
        {
            var     item = (VLogEntry)args.Item;
            // Rejected by default and accepted only when FilterEntry returns true.
            args.Accepted = false;

            if (!this.Filters.FilterEntry(item))
                return;

            args.Accepted       = true;
        }

        /// <summary>
        /// Refresh runs HandleEntryFilter again over every entry, so a changed type filter takes
        /// effect on entries already listed.
        /// </summary>
        private void TypeFilters_CollectionItemPropertyChanged(object sender, CollectionItemPropertyChangedEventArgs e)
        {
            // refresh the view.
            this.EntriesView.View.Refresh();
        }

        /// <summary>
        /// Same refresh when a level filter property changes.
        /// </summary>
        private void LevelFilter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // refresh the view.
            this.EntriesView.View.Refresh();
        }

        /// <summary>
        /// Same refresh for changes to the top-level filter properties.
        /// </summary>
        private void Filters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // refresh the view.
            this.EntriesView.View.Refresh();
        }

        /// <summary>
        /// Clears only the entries held by this viewer, so later log entries still arrive.
        /// </summary>
        private void ExecuteDeleteCommand(object sender, ExecutedRoutedEventArgs args)
        {
            this.Entries.Clear();
        }

        private void ExecuteSaveAsCommand(object sender, ExecutedRoutedEventArgs args)
        {
            // Configure save file dialog box
            Microsoft.Win32.SaveFileDialog  dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName       = "zoomin_log";
            dlg.DefaultExt     = ".txt";
            dlg.Filter         = "Text documents (.txt)|*.txt";

            // Show save file dialog box
            bool? result = dlg.ShowDialog();

            // ShowDialog returns false or null when the user cancels, and then nothing is written.
            if (result == false || result == null)
                return;

            // StreamWriter replaces any existing file at the chosen path. Each entry is formatted
            // by StandardVLogFormatter and written as one line, in list order, ignoring the
            // current filters.
            using (var stream = new StreamWriter(dlg.FileName))
            {
                VLogFormatter formatter = new StandardVLogFormatter();
                foreach (var entry in this.Entries)
                {
                    string text = formatter.FormatEntry(entry);
                    stream.WriteLine(text);
                }
            }
        }

        /// <summary>
        /// Command to save the filter settings
        /// </summary>
        public DelegateCommand SaveFiltersCommand
        {
            get { return _saveflts ?? (_saveflts = new DelegateCommand(this.ExcecuteSaveFiltersCommand)); }
        }
        

        private void ExcecuteSaveFiltersCommand(object parameter)
        {
            // _flts is already set here because the constructor reads Filters.
            XamlHelper.Save(_flts, this.FilterFile);
        }

        /// <summary>
        /// Invoked when the window is closing.
        /// </summary>
        protected override void OnClosed(EventArgs args)
        {
            // Removing a new delegate works because delegates compare equal by target and method.
            // Without this, the static VLog event would keep the closed window alive and keep
            // posting entries to it.
            VLog.LogEntryLogged -= new EventHandler<VLogEntry>(this.HandleLogEntries);
            this.Filters        .PropertyChanged -= new PropertyChangedEventHandler(this.Filters_PropertyChanged);
            this.Filters.LevelFilter.PropertyChanged -= new PropertyChangedEventHandler(this.LevelFilter_PropertyChanged);
            this.Filters.TypeFilters.CollectionItemPropertyChanged -= new EventHandler<CollectionItemPropertyChangedEventArgs>(this.TypeFilters_CollectionItemPropertyChanged);
            base.OnClosed(args);
        }
    }
}
