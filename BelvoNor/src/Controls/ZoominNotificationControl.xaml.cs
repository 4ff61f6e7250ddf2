/*
 * A user control that shows the notification currently held by the add-in's notification manager.
 * It colours the notification by style, offers a close button, and offers an action that either
 * opens a popup showing a visual or runs a callback. At run time, the Loaded handler binds
 * Notification to the manager's Current and binds the control's Visibility to
 * NotificationVisibility. In the designer, a sample notification is assigned instead. Every change
 * of Notification closes the popup, raises change events for the computed properties, refreshes
 * both commands, restarts the auto-close timer and may auto-run the action. Closing, an auto-close
 * tick or a callback that returns true all call Pop on the notification.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Input;
using BelvoNor.Model;
using Bratatra.Core.Helpers;
using BelvoNor.Helpers.WPF;
using BelvoNor.Commands;

namespace BelvoNor.Controls
{
	public partial class ZoominNotificationControl : UserControl, INotifyPropertyChanged
	{
		#region Auto Notification Fade
		private DispatcherTimer _autoclosetimer;
		/// <summary>
		/// Created on first use with its Tick handler attached once. One timer is reused for every
		/// notification and is stopped and restarted on each change.
		/// </summary>
		private DispatcherTimer AutoCloseTimer
		{
			get
			{
				if (_autoclosetimer == null)
				{
					_autoclosetimer = new DispatcherTimer();
					_autoclosetimer.Tick += new EventHandler(HandleAutoCloseTick);
				}
				return _autoclosetimer;
			}
		}
		#endregion

		#region Construction
		public ZoominNotificationControl()
		{
			InitializeComponent();

			// In the designer there is no add-in model to bind to, so a sample notification is
			// assigned. The Loaded hookup in the else branch runs only at run time.
			if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
			{
				// fake some info so we can see what's going on
				this.Notification = new ZoominNotification()
				{
					NotificationID = "MoveToPriority",
					Style = ZoominNotificationStyle.Info,
					Flags = ZoominNotificationFlag.CanClose,
					Text = "This is just a design mode notification",
					Action = new ZoominNotificationAction("Take some action here", null)
				};
			}
			else
				Loaded += new RoutedEventHandler(HandleLoaded);
		}
		#endregion

		#region Notification DependencyProperty
		/// <summary>
		/// The default value is null, and NotificationPropertyChanged runs on every change,
		/// including a change to null.
		/// </summary>
		public static readonly DependencyProperty NotificationProperty = DependencyProperty.Register("Notification", typeof(ZoominNotification), typeof(ZoominNotificationControl), new FrameworkPropertyMetadata(null, NotificationPropertyChanged));
		public ZoominNotification Notification
		{
			get { return (ZoominNotification)GetValue(NotificationProperty); }
			set { SetValue(NotificationProperty, value); }
		}

		private static void NotificationPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
		{
			// The static metadata callback only forwards to the instance overload below.
			ZoominNotificationControl ctrl = (ZoominNotificationControl)source;
			ctrl.NotificationPropertyChanged(args);
		}

		private void NotificationPropertyChanged(DependencyPropertyChangedEventArgs args)
		{
			// close any drop down window
			ActionPopup.IsOpen = false;
			// Content is cleared so the previous notification's action visual is not kept alive or
			// shown again.
			ActionPopup.PopupContent = null;

			// visibility
			PropertyHelper.Raise(PropertyChanged, this, () => NotificationVisibility);
			// These computed properties are plain CLR getters derived from Notification, so
			// bindings see new values only through these explicit events.
			PropertyHelper.Raise(PropertyChanged, this, () => CloseVisibility);
			PropertyHelper.Raise(PropertyChanged, this, () => ActionVisibility);
			PropertyHelper.Raise(PropertyChanged, this, () => CaptionBrush);
			PropertyHelper.Raise(PropertyChanged, this, () => ForegroundBrush);

			CloseCommand.RaiseCanExecuteChanged();
			ActionCommand.RaiseCanExecuteChanged();
			// The timer is stopped before anything else, so an interval started for the previous
			// notification can't pop the new one.
			AutoCloseTimer.Stop();
			if (Notification != null)
			{
				if (Notification.Flags.HasFlag(ZoominNotificationFlag.AutoClose))
				{
					AutoCloseTimer.Interval = Notification.AutoCloseSpan;
					AutoCloseTimer.Start();
				}

				// The action runs on its own only when the flag is set, an Explorer is assigned
				// and active, and CanExecute passes. For example, nothing runs while the popup is
				// open or when the action has neither a visual nor a callback.
				if (Notification.Flags.HasFlag(ZoominNotificationFlag.ActionAutoExecute) && Explorer != null && Explorer.IsActive && ActionCommand.CanExecute(null))
					ActionCommand.Execute(null);
			}
		}
		#endregion

		#region Explorer DependencyProperty
		public static readonly DependencyProperty ExplorerProperty = DependencyProperty.Register("Explorer", typeof(ZoominExplorer), typeof(ZoominNotificationControl), new FrameworkPropertyMetadata(null, ExplorerPropertyChanged));
		public ZoominExplorer Explorer
		{
			get { return (ZoominExplorer)GetValue(ExplorerProperty); }
			set { SetValue(ExplorerProperty, value); }
		}

		private static void ExplorerPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
		{
			ZoominNotificationControl ctrl = (ZoominNotificationControl)source;
			ctrl.ExplorerPropertyChanged(args);
		}

		/// <summary>
		/// Nothing reacts to Explorer changes. The value is only read when a notification arrives.
		/// </summary>
		private void ExplorerPropertyChanged(DependencyPropertyChangedEventArgs args)
		{

		}
		#endregion

		#region Visibility Binding
		public Visibility NotificationVisibility
		{
			get
			{
				if (Notification == null)
					return Visibility.Collapsed;
				return Visibility.Visible;
			}
		}

		public Visibility CloseVisibility
		{
			get
			{
				if (Notification == null)
					return Visibility.Collapsed;
				// A notification without the CanClose flag hides the close button.
				// CanExecuteCloseCommand does not check this flag.
				if (!Notification.Flags.HasFlag(ZoominNotificationFlag.CanClose))
					return Visibility.Collapsed;
				return Visibility.Visible;
			}
		}

		public Visibility ActionVisibility
		{
			get
			{
				if (Notification == null)
					return Visibility.Collapsed;
				// Visibility only needs a non-null Action. CanExecuteActionCommand also requires a
				// visual or a callback, so a visible action may be disabled.
				if (Notification.Action == null)
					return Visibility.Collapsed;
				return Visibility.Visible;
			}
		}

		public Brush ForegroundBrush
		{
			get
			{
				if (Notification == null)
					return Brushes.Transparent;

				// Each known style maps to a resource key. A null notification gives Transparent
				// and an unmapped style gives Black. FindResource throws if the key can't be found
				// in scope.
				switch (Notification.Style)
				{
					case ZoominNotificationStyle.Info:
						return (Brush)this.FindResource("InfoForegroundBrush");

					case ZoominNotificationStyle.Warning:
						return (Brush)this.FindResource("WarningForegroundBrush");

					case ZoominNotificationStyle.Error:
						return (Brush)this.FindResource("ErrorForegroundBrush");

					default:
						return Brushes.Black;
				}
			}
		}

		public Brush CaptionBrush
		{
			get
			{
				if (Notification == null)
					return Brushes.Transparent;

				switch (Notification.Style)
				{
					case ZoominNotificationStyle.Info:
						return (Brush)this.FindResource("InfoCaptionBrush");

					case ZoominNotificationStyle.Warning:
						return (Brush)this.FindResource("WarningCaptionBrush");

					case ZoominNotificationStyle.Error:
						return (Brush)this.FindResource("ErrorCaptionBrush");

					default:
						return Brushes.Black;
				}
			}
		}
		#endregion
		
		#region Popup
		private ZoominPopup _popup;
		public ZoominPopup ActionPopup
		{
			get
			{
				if (_popup == null)
				{
					_popup = new ZoominPopup();
					// The popup is created once, on first access, and opens below xm_notifier.
					_popup.PlacementTarget = xm_notifier;
					_popup.Placement = PlacementMode.Bottom;
					_popup.Opened += new EventHandler(HandlePopupOpened);
					_popup.Closed += new EventHandler(HandlePopupClosed);
					// The binding lets the CloseNotification routed command, raised from inside
					// popup content, close the notification through CloseCommand.
					_popup.CommandBindings.Add(new CommandBinding(ZoominCommands.CloseNotification, new ExecutedRoutedEventHandler(ExecuteCloseRoutedCommand)));
				}
				return _popup;
			}
		}

		private void HandlePopupOpened(object sender, EventArgs e)
		{
			// The popup's open state is part of CanExecuteActionCommand, so the command is
			// re-queried when it opens and when it closes.
			ActionCommand.RaiseCanExecuteChanged();
		}

		private void HandlePopupClosed(object sender, EventArgs e)
		{
			// The visual is released on close. NotificationPropertyChanged does the same when the
			// notification changes.
			ActionPopup.PopupContent = null;
			ActionCommand.RaiseCanExecuteChanged();
		}
		#endregion

		#region Lifecycle
		void HandleLoaded(object sender, RoutedEventArgs e)
		{
			{
				// A binding is used instead of a one-time copy, so each change of the manager's
				// Current flows into Notification and triggers its change callback.
				Binding b = new Binding("Current");
				b.Source = Globals.ThisAddIn.ZoominModel.NotificationManager;
				this.SetBinding(NotificationProperty, b);
			}
			{
				// The Visibility binding works only because NotificationPropertyChanged raises
				// PropertyChanged for NotificationVisibility.
				Binding b = new Binding("NotificationVisibility");
				b.Source = this;
				this.SetBinding(VisibilityProperty, b);
			}
		}
		#endregion

		#region AutoClose
		void HandleAutoCloseTick(object sender, EventArgs e)
		{
			// Stopping first makes the timer fire once per notification instead of repeatedly.
			AutoCloseTimer.Stop();
			Notification.Pop();
		}
		#endregion

		#region Close Command
		private DelegateCommand _closecmd;
		public DelegateCommand CloseCommand
		{
			get { return _closecmd ?? (_closecmd = new DelegateCommand(ExecuteCloseCommand, CanExecuteCloseCommand)); }
		}

		private void ExecuteCloseCommand(object parameter)
		{
			// CanExecuteCloseCommand guards against a null Notification before this runs.
			Notification.Pop();
		}

		private bool CanExecuteCloseCommand(object parameter)
		{
			if (Notification == null)
				return false;

			return true;
		}
		#endregion

		#region Action Command
		private DelegateCommand _actioncmd;
		public DelegateCommand ActionCommand
		{
			get { return _actioncmd ?? (_actioncmd = new DelegateCommand(ExecuteActionCommand, CanExecuteActionCommand)); }
		}

		private bool CanExecuteActionCommand(object parameter)
		{
			// While the popup is open, the action is disabled, so it can't be reopened or run a
			// second time.
			if (ActionPopup.IsOpen)
				return false;

			if (Notification == null)
				return false;

			if (Notification.Action == null)
				return false;

			if (Notification.Action.Visual == null && Notification.Action.Action == null)
				return false;

			return true;
		}

		private void ExecuteActionCommand(object parameter)
		{
			// A visual takes precedence. The callback runs only when there is no visual.
			if (Notification.Action.Visual != null)
			{
				ActionPopup.PopupContent = Notification.Action.Visual;
				ActionPopup.IsOpen = true;
			}
			else if (Notification.Action.Action != null)
			{
				// The callback's return value decides the outcome: true pops the notification and
				// false leaves it showing.
				if (Notification.Action.Action(Notification))
					Notification.Pop();
			}
		}

		private void ExecuteCloseRoutedCommand(object sender, ExecutedRoutedEventArgs args)
		{
			// The routed command goes through the same CanExecute check as the button, so a null
			// notification is ignored.
			if (!CloseCommand.CanExecute(args.Parameter))
				return;
			CloseCommand.Execute(args.Parameter);
		}
		#endregion

		#region PropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion
	}
}
