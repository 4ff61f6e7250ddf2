using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Bratatra.Core.Helpers;
using Vallenex.Core.Common.Model;
using BelvoNor.Controls;
using BelvoNor.Model;
using BelvoNor.Oom;

namespace BelvoNor.Views
{
	/// <summary>
	/// Content of DashboardViewHost. Choosing a box shows that box in the active explorer; clicking a
	/// tile shows the tile's stack in the chosen box.
	/// </summary>
	public partial class DashboardView : UserControl, INotifyPropertyChanged
	{
		private ListCollectionView _stacks;

		public static readonly DependencyProperty SelectedBoxProperty =
			DependencyProperty.Register("SelectedBox", typeof(ZoominBox), typeof(DashboardView),
			                            new FrameworkPropertyMetadata(ZoominBox.Priority, SelectedBoxPropertyChanged));

		public DashboardView()
		{
			InitializeComponent();
			Model.PropertyChanged += HandleModelPropertyChanged;
			ShowStacks();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public ZoominModel Model
		{
			get { return Globals.ThisAddIn.ZoominModel; }
		}

		/// <summary>
		/// The active account's stacks shown on the dashboard of the selected box (ZoominStack.IsVisibleOnDashboard).
		/// </summary>
		public ListCollectionView Stacks
		{
			get { return _stacks; }
		}

		public ZoominBox SelectedBox
		{
			get { return (ZoominBox)GetValue(SelectedBoxProperty); }
			set { SetValue(SelectedBoxProperty, value); }
		}

		private static void SelectedBoxPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
		{
			var view = (DashboardView)source;
			if (view._stacks != null)
				view._stacks.Refresh();
			view.Navigate(null);
		}

		private void HandleModelPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == "ActiveAccount")
				ShowStacks();
		}

		private void ShowStacks()
		{
			var account = Model.ActiveAccount;
			_stacks = account == null ? null : new ListCollectionView(account.Stacks)
			{
				Filter = s => ((ZoominStack)s).IsVisibleOnDashboard(SelectedBox),
				IsLiveFiltering = true
			};
			if (_stacks != null)
				foreach (var path in new[] { "Visibility", "PriorityEMails.IsVisibleOnDashboard", "ThinkEMails.IsVisibleOnDashboard", "DoneEMails.IsVisibleOnDashboard" })
					_stacks.LiveFilteringProperties.Add(path);
			PropertyHelper.Raise(PropertyChanged, this, () => Stacks);
		}

		private void HandleStackClick(object sender, MouseButtonEventArgs args)
		{
			Navigate(((DashboardStackControl)sender).Stack);
		}

		private void Navigate(ZoominStack stack)
		{
			var explorer = Model.Explorers.ActiveExplorer;
			var account = Model.ActiveAccount;
			if (explorer == null || account == null)
				return;
			OomExplorer.NavigateToStack(explorer, account, SelectedBox, stack);
		}
	}
}
