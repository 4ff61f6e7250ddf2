using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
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
	public partial class DashboardView : UserControl
	{
		public static readonly DependencyProperty SelectedBoxProperty =
			DependencyProperty.Register("SelectedBox", typeof(ZoominBox), typeof(DashboardView),
			                            new FrameworkPropertyMetadata(ZoominBox.Priority, SelectedBoxPropertyChanged));

		public DashboardView()
		{
			InitializeComponent();
		}

		public ZoominModel Model
		{
			get { return Globals.ThisAddIn.ZoominModel; }
		}

		public ZoominBox SelectedBox
		{
			get { return (ZoominBox)GetValue(SelectedBoxProperty); }
			set { SetValue(SelectedBoxProperty, value); }
		}

		private static void SelectedBoxPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
		{
			((DashboardView)source).Navigate(null);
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
