/*
 * A WPF window where the user picks a XAML test script and an output directory, then runs every
 * automated test in that script against the add-in's active account. The ScriptFile and
 * OutputDirectory setters raise change notifications and re-query StartTestCommand, so the start
 * command is enabled only once both paths are non-empty. Starting checks the account, then the
 * script, then the directory, and stops with a message box at the first failure. It then runs the
 * tests one after another, all sharing one context.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using Bratatra.Core.Helper;
using Bratatra.Core.Helpers;
using BelvoNor.Helpers.WPF;
using BelvoNor.Helpers;
using BelvoNor.Test;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using FileInfo = System.IO.FileInfo;
using DirectoryInfo = System.IO.DirectoryInfo;

namespace BelvoNor.Controls.Ribbon
{
	public partial class AutomatedTestWindow : Window, INotifyPropertyChanged
	{
		#region Construction
		public AutomatedTestWindow()
		{
			InitializeComponent();
		}
		#endregion

		#region Script File Property
		private string _script;
		public string ScriptFile
		{
			get { return _script; }
			set
			{
				_script = value;
				// The expression is resolved to the property name by PropertyHelper, so bindings
				// to ScriptFile refresh.
				RaisePropertyChanged(() => ScriptFile);
				// StartTestCommand's CanExecute depends on this value, so the command must be
				// re-queried or its button keeps its stale enabled state.
				StartTestCommand.RaiseCanExecuteChanged();
			}
		}
		#endregion

		#region Output Directory Property
		private string _outdir;
		public string OutputDirectory
		{
			get { return _outdir; }
			set
			{
				_outdir = value;
				RaisePropertyChanged(() => OutputDirectory);
				StartTestCommand.RaiseCanExecuteChanged();
			}
		}
		#endregion

		#region BrowseScript Command
		private DelegateCommand _browsescriptcommand;
		public DelegateCommand BrowseScriptCommand
		{
			// Created lazily on first read; later reads return the same instance.
			get { return _browsescriptcommand ?? (_browsescriptcommand = new DelegateCommand(ExecuteBrowseScriptCommand)); }
		}

		private void ExecuteBrowseScriptCommand(object parameter)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Title = "Select the script file";
			ofd.Filter = "XAML Files (.xaml)|*.xaml";
			// ShowDialog returns a nullable bool, and null or false both mean cancel, which leaves
			// ScriptFile unchanged.
			if (ofd.ShowDialog() != true)
				return;

			this.ScriptFile = ofd.FileName;
		}
		#endregion

		#region BrowseOutputDirectory Command
		private DelegateCommand _browseoutputdirectorycommand;
		public DelegateCommand BrowseOutputDirectoryCommand
		{
			get { return _browseoutputdirectorycommand ?? (_browseoutputdirectorycommand = new DelegateCommand(ExecuteBrowseOutputDirectoryCommand)); }
		}

		private void ExecuteBrowseOutputDirectoryCommand(object parameter)
		{
			System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
			if (fbd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				return;

			this.OutputDirectory = fbd.SelectedPath;
		}
		#endregion
		
		#region StartTest Command
		private DelegateCommand _starttestcommand;
		public DelegateCommand StartTestCommand
		{
			// Unlike the browse commands, this one passes a CanExecute predicate, which the two
			// property setters re-query.
			get { return _starttestcommand ?? (_starttestcommand = new DelegateCommand(ExecuteStartTestCommand, CanExecuteStartTestCommand)); }
		}

		private void ExecuteStartTestCommand(object parameter)
		{
			// get ourselves a workspace
			var acct = Globals.ThisAddIn.ZoominModel.ActiveAccount;
			if (acct == null)
			{
				MessageBox.Show("No active account");
				return;
			}
			
			// load the test contexts
			var alltests = XamlHelper.Load<AutomatedTests>(new FileInfo(this.ScriptFile));
			// A null result from the loader means the script could not be read as an
			// AutomatedTests collection.
			if (alltests == null)
			{
				MessageBox.Show("Unable to load the specified test file");
				return;
			}

			// create a test infrastructure
			DirectoryInfo outdir = new DirectoryInfo(OutputDirectory);
			// CanExecute only checks that the path is non-empty, so existence is checked here at
			// run time.
			if (!outdir.Exists)
			{
				MessageBox.Show("Output directory does not exist");
				return;
			}

			// fire off the tests
			AutomatedTestCntx cntx = new AutomatedTestCntx(outdir, acct);
			// Each test is run inside its own try block. Any exception is passed to
			// ObjectHelper.NOOP, and the loop moves on to the next test.
			foreach (AutomatedTest test in alltests)
				try { test.StartTest(cntx); }
				catch (Exception ex) { ObjectHelper.NOOP(ex); }
		}

		private bool CanExecuteStartTestCommand(object parameter)
		{
			// An empty or null string disables the command. Whether the file or folder actually
			// exists is not checked here.
			if (String.IsNullOrEmpty(this.ScriptFile))
				return false;
			if (String.IsNullOrEmpty(this.OutputDirectory))
				return false;
			return true;
		}
		#endregion

		#region PropertyChanged Event
		public event PropertyChangedEventHandler PropertyChanged;
		public bool RaisePropertyChanged(Expression<Func<Object>> propexp)
		{
			// Returns whatever PropertyHelper reports. A null PropertyChanged handler is passed
			// through to it as is.
			return PropertyHelper.RaisePropertyChanged(PropertyChanged, this, propexp);
		}
		#endregion
	}
}
