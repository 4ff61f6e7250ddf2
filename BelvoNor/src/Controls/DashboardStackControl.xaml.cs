/*
 * Shows a stack's header text, footer text and mail count in a dashboard tile, with corner brushes
 * picked by box kind. Stack and ZoominBox are dependency properties, and a change to either raises
 * PropertyChanged for the computed display properties so bindings read them again. It then rebinds
 * Count to the StackCount of the mail collection the stack returns for the current box. ShowText
 * and ShowCount are plain fields that switch the visibilities off, and a change to Count refreshes
 * only CountVisibility.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Bratatra.Core.Helpers;
using BelvoNor.Model;
using Vallenex.Core.Common.Model;
using System.Windows.Data;
using BelvoNor.Resources;
using System.Windows.Media;

namespace BelvoNor.Controls
{
	public partial class DashboardStackControl : UserControl, INotifyPropertyChanged
	{
		public DashboardStackControl()
		{
			InitializeComponent();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public ZoominStack Stack
		{
			get { return (ZoominStack)GetValue(StackProperty); }
			set { SetValue(StackProperty, value); }
		}
		/// <summary>
		/// The default is null, which keeps the header, footer and count collapsed until a stack is
		/// assigned.
		/// </summary>
		public static readonly DependencyProperty StackProperty = DependencyProperty.Register("Stack", typeof(ZoominStack), typeof(DashboardStackControl), new FrameworkPropertyMetadata(null, OnStackPropertyChanged));
		private static void OnStackPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
		{
			DashboardStackControl target = (DashboardStackControl)source;
			target.OnStackPropertyChanged(args);
		}
		/// <summary>
		/// Every display property is computed in its getter rather than stored, so each one is
		/// announced here. BindCountProperty runs last so that Count follows the collection of the
		/// new stack.
		/// </summary>
		void OnStackPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			PropertyHelper.Raise(PropertyChanged, this, () => HeaderVisibility);
			PropertyHelper.Raise(PropertyChanged, this, () => HeaderText);
			PropertyHelper.Raise(PropertyChanged, this, () => FooterVisibility);
			PropertyHelper.Raise(PropertyChanged, this, () => FooterText);
			PropertyHelper.Raise(PropertyChanged, this, () => CountVisibility);
			
			PropertyHelper.Raise(PropertyChanged, this, () => CornerBrush);
			PropertyHelper.Raise(PropertyChanged, this, () => CornerBrushOutline);
			PropertyHelper.Raise(PropertyChanged, this, () => CornerBrushHighlight);
			
			BindCountProperty();
		}
		
		public ZoominBox ZoominBox
		{
			get { return (ZoominBox)GetValue(ZoominBoxProperty); }
			set { SetValue(ZoominBoxProperty, value); }
		}
		/// <summary>
		/// The default is Priority, so priority corner colours show before any value is set. The
		/// change callback is the Stack one, so a box change also refreshes the header, footer and
		/// count.
		/// </summary>
		public static readonly DependencyProperty ZoominBoxProperty = DependencyProperty.Register("ZoominBox", typeof(ZoominBox), typeof(DashboardStackControl), new FrameworkPropertyMetadata(ZoominBox.Priority, OnStackPropertyChanged));
		private static void OnZoominBoxPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
		{
			DashboardStackControl target = (DashboardStackControl)source;
			target.OnZoominBoxPropertyChanged(args);
		}

		void OnZoominBoxPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			PropertyHelper.Raise(PropertyChanged, this, () => CornerBrush);
			PropertyHelper.Raise(PropertyChanged, this, () => CornerBrushOutline);
			PropertyHelper.Raise(PropertyChanged, this, () => CornerBrushHighlight);

			BindCountProperty();
		}
		
		public int Count
		{
			get { return (int)GetValue(CountProperty); }
			set { SetValue(CountProperty, value); }
		}
		/// <summary>
		/// This is filled by the StackCount binding set up in BindCountProperty, and a value of
		/// zero hides the count.
		/// </summary>
		public static readonly DependencyProperty CountProperty = DependencyProperty.Register("Count", typeof(int), typeof(DashboardStackControl), new FrameworkPropertyMetadata(0, CountPropertyChanged));
		
		private static void CountPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
		{
			DashboardStackControl target = (DashboardStackControl)source;
			target.CountPropertyChanged(args);
		}

		void CountPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			PropertyHelper.Raise(PropertyChanged, this, () => CountVisibility);
		}
		
		/// <summary>
		/// This is a plain field, not a dependency property, so its changes reach bindings only
		/// through PropertyChanged.
		/// </summary>
		bool _showtxt = true;
		public bool ShowText
		{
			get { return _showtxt; }
			set
			{
				// Returning early on an equal value avoids raising notifications that change
				// nothing.
				if (_showtxt.Equals(value)) return;
				_showtxt = value;
				PropertyHelper.Raise(this.PropertyChanged, this, () => ShowText);
				// HeaderVisibility and FooterVisibility both read this flag, so both are announced
				// again.
				PropertyHelper.Raise(this.PropertyChanged, this, () => HeaderVisibility);
				PropertyHelper.Raise(this.PropertyChanged, this, () => FooterVisibility);
			}
		}
		bool _showcnt = true;
		public bool ShowCount
		{
			get { return _showcnt; }
			set
			{
				if (_showcnt.Equals(value)) return;
				_showcnt = value;
				PropertyHelper.Raise(this.PropertyChanged, this, () => ShowCount);
				PropertyHelper.Raise(this.PropertyChanged, this, () => CountVisibility);
			}
		}
		
		public Visibility HeaderVisibility
		{
			get 
			{
				// The checks run in order. For example, with text shown and a stack set but
				// FromText and AboutText both empty, HeaderText is empty, so the header collapses.
				if (!_showtxt) return Visibility.Collapsed;
				if (Stack == null) return Visibility.Collapsed;
				if (string.IsNullOrEmpty(HeaderText)) return Visibility.Collapsed;
				return Visibility.Visible;
			}
		}
		public Visibility FooterVisibility
		{
			get 
			{
				if (!_showtxt) return Visibility.Collapsed;
				if (Stack == null) return Visibility.Collapsed;
				if (string.IsNullOrEmpty(FooterText)) return Visibility.Collapsed;
				return Visibility.Visible;
			}
		}
		
		public Visibility CountVisibility
		{
			get 
			{
				if (!_showcnt) return Visibility.Collapsed;
				if (Stack == null) return Visibility.Collapsed;
				// A Keep box hides the count whatever Count holds.
				if (ZoominBox == ZoominBox.Keep) return Visibility.Collapsed;
				if (Count == 0) return Visibility.Collapsed;
				return Visibility.Visible;
			}
		}
		
		/// <summary>
		/// This uses FromText when it is present, otherwise AboutText, in upper case. For example,
		/// FromText "ann" with AboutText "inbox" gives the header "ANN", while an empty FromText
		/// gives "INBOX".
		/// </summary>
		public string HeaderText
		{
			get 
			{
				if (Stack == null) return string.Empty;
				string text = string.IsNullOrEmpty(Stack.FromText) ? Stack.AboutText : Stack.FromText;
				if (string.IsNullOrEmpty(text)) return string.Empty;
				return text.ToUpper();
			}
		}
		public string FooterText
		{
			get 
			{
				if (Stack == null) return string.Empty;
				// The footer shows AboutText only when FromText has taken the header, so the same
				// text never appears in both places.
				string text = string.IsNullOrEmpty(Stack.FromText) ? string.Empty : Stack.AboutText;
				if (string.IsNullOrEmpty(text)) return string.Empty;
				return text.ToUpper();
			}
		}
		
		/// <summary>
		/// Box kinds other than Priority and Think get a transparent corner.
		/// </summary>
		public Brush CornerBrush
		{
			get
			{
				if (ZoominBox == ZoominBox.Priority) return ZoominBrushes.PriorityBoxCornerBackground;
				if (ZoominBox == ZoominBox.Think) return ZoominBrushes.ThinkBoxCornerBackground;
				return Brushes.Transparent;
			}
		}
		
		public Brush CornerBrushOutline
		{
			get
			{
				if (ZoominBox == ZoominBox.Priority) return ZoominBrushes.PriorityBoxCornerOutline;
				if (ZoominBox == ZoominBox.Think) return ZoominBrushes.ThinkBoxCornerOutline;
				return Brushes.Transparent;
			}
		}
		
		public Brush CornerBrushHighlight
		{
			get
			{
				if (ZoominBox == ZoominBox.Priority) return ZoominBrushes.PriorityBoxCornerHighlight;
				if (ZoominBox == ZoominBox.Think) return ZoominBrushes.ThinkBoxCornerHighlight;
				return Brushes.Transparent;
			}
		}
		
		/// <summary>
		/// When there is no stack or no collection for the box, clearing the binding returns Count
		/// to its default of 0, which hides the count.
		/// </summary>
		private void BindCountProperty()
		{
			VallenexBoxedMailCollection box = Stack == null ? null : Stack.GetBoxedEMails(ZoominBox);
			if (box == null)
			{
				BindingOperations.ClearBinding(this, CountProperty);
				return;
			}
			// A new binding is made on each call and replaces the last one, so switching the stack
			// or box points Count at the new collection.
			Binding binding = new Binding("StackCount");
			binding.Source = box;
			BindingOperations.SetBinding(this, CountProperty, binding);
		}
	}
}
