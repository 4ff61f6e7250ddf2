/*
 * A WPF control that acts as a clickable tile for one ZoominBox value, held in DisplayBox, and
 * shares a two-way bound SelectedBox with whatever it is bound to. A left press followed by a left
 * release on the control writes DisplayBox into SelectedBox. BackgroundBrush, MaskBrush and Image
 * have no setters. They are computed from DisplayBox, SelectedBox and hover state, so every change
 * to those inputs re-raises them through PropertyChanged. Handlers for that event are kept in a
 * delegate field that is updated with a lock-free compare-and-swap loop.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Bratatra.Core.Helpers;
using Vallenex.Core.Common.Model;
using BelvoNor.Resources;

namespace BelvoNor.Controls
{
    public partial class DashboardBoxButton : UserControl, INotifyPropertyChanged
    {
        private ZoominBox _displaybox;
        /// <summary>
        /// True only between a left press on this control and the next release. Entering or leaving
        /// the control clears it, so a press made elsewhere, or a drag that goes out and comes
        /// back, never selects.
        /// </summary>
        private bool _isleftbtndown;
        /// <summary>
        /// Backing delegate for PropertyChanged. The event accessors update it, and
        /// PropertyHelper.Raise reads it.
        /// </summary>
        private PropertyChangedEventHandler eh;

        /// <summary>
        /// The default is PRIORITY. The property binds two-way by default, so a click pushes the
        /// new selection back to the bound source.
        /// </summary>
        public static readonly DependencyProperty SelectedBoxProperty =
            DependencyProperty.Register("SelectedBox", typeof(ZoominBox), typeof(DashboardBoxButton),
                                        new FrameworkPropertyMetadata(ZoominBox.PRIORITY, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, 
                                            SelectedBoxPropertyChanged));

        public DashboardBoxButton()
        {
            InitializeComponent();
        }

        public ZoominBox SelectedBox
        {
            get { return (ZoominBox)GetValue(SelectedBoxProperty); }
            set { SetValue(SelectedBoxProperty, value); }
        }

        private static void SelectedBoxPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var boxbtn = (DashboardBoxButton)source;
            boxbtn.SelectedBoxPropertyChanged(args);
        }

        /// <summary>
        /// Only the derived properties are re-announced, because a new selection changes their
        /// values but not DisplayBox.
        /// </summary>
        private void SelectedBoxPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            PropertyHelper.Raise(eh, this, () => BackgroundBrush);
            PropertyHelper.Raise(eh, this, () => MaskBrush);
            PropertyHelper.Raise(eh, this, () => Image);
        }

        public ZoominBox DisplayBox
        {
            get { return _displaybox; }
            set
            {
                // Assigning the same box again raises nothing.
                if (_displaybox == value) return;
                _displaybox = value;
                PropertyHelper.Raise(eh, this, () => BackgroundBrush);
                PropertyHelper.Raise(eh, this, () => MaskBrush);
                PropertyHelper.Raise(eh, this, () => Image);
                PropertyHelper.Raise(eh, this, () => DisplayBox);
            }
        }

        public Brush BackgroundBrush
        {
            get
            {
                // The tile is highlighted when it is hovered or selected. For example, with
                // SelectedBox THINK, DisplayBox DONE and no hover, the background is Transparent.
                if (IsMouseOver)
                {
                    return ZoominBrushes.GetBoxSolidBrush(DisplayBox);
                }
                if (SelectedBox == DisplayBox)
                {
                    return ZoominBrushes.GetBoxSolidBrush(DisplayBox);
                }
                return System.Windows.Media.Brushes.Transparent;
            }
        }

        public Brush MaskBrush
        {
            get
            {
                // Mirrors BackgroundBrush: the mask is white on a highlighted tile and AppPrimary
                // otherwise.
                if (IsMouseOver)
                {
                    return ZoominBrushes.AppWhite;
                }
                if (SelectedBox == DisplayBox)
                {
                    return ZoominBrushes.AppWhite;
                }
                return ZoominBrushes.AppPrimary;
            }
        }

        public ImageSource Image
        {
            get
            {
                return GetBoxImageSource(DisplayBox);
            }
        }

        /// <summary>
        /// LASTREAD shows the generic "other" image. Any value not listed returns null.
        /// </summary>
        private ImageSource GetBoxImageSource(ZoominBox box)
        {
            switch (box)
            {
                case ZoominBox.PRIORITY:
                    return Assets.DashboardPriorityImg;
                case ZoominBox.THINK:
                    return Assets.DashboardThinkImg;
                case ZoominBox.DONE:
                    return Assets.DashboardDoneImg;
                case ZoominBox.LASTREAD:
                    return Assets.DashboardOtherImg;
            }

            return null;
        }

        protected override void OnMouseDown(MouseButtonEventArgs args)
        {
            if (args.ChangedButton == MouseButton.Left)
            {
                _isleftbtndown = true;
            }

            base.OnMouseDown(args);
        }

        protected override void OnMouseUp(MouseButtonEventArgs args)
        {
            // A release only counts if this control also saw the press.
            if (args.ChangedButton == MouseButton.Left && _isleftbtndown)
            {
                // SetCurrentValue changes the value without replacing an existing binding, so the
                // two-way binding still carries it to the source.
                SetCurrentValue(SelectedBoxProperty, DisplayBox);
            }

            base.OnMouseUp(args);
        }

        protected override void OnMouseEnter(MouseEventArgs args)
        {
            _isleftbtndown = false;
            // IsMouseOver has just changed, so the hover-dependent brushes are re-raised.
            PropertyHelper.Raise(eh, this, () => BackgroundBrush);
            PropertyHelper.Raise(eh, this, () => MaskBrush);
            base.OnMouseEnter(args);
        }

        protected override void OnMouseLeave(MouseEventArgs args)
        {
            _isleftbtndown = false;
            PropertyHelper.Raise(eh, this, () => BackgroundBrush);
            PropertyHelper.Raise(eh, this, () => MaskBrush);
            base.OnMouseLeave(args);
        }
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Snapshots the field, builds the combined delegate and swaps it in only if the field
            // still holds the snapshot. If another thread changed it in between, the loop retries
            // with the newer value. The local eh shadows the field.
            add
            {
                PropertyChangedEventHandler eh = this.eh;
                PropertyChangedEventHandler eh2;
                do
                {
                    eh2 = eh;
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)System.Delegate.Combine(eh2, value);
                    eh = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.eh, value2, eh2);
                }
                while (eh != eh2);
            }
            // Same retry loop for removal. Removing a handler that was never added leaves the list
            // unchanged.
            remove
            {
                PropertyChangedEventHandler eh = this.eh;
                PropertyChangedEventHandler eh2;
                do
                {
                    eh2 = eh;
                    PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)System.Delegate.Remove(eh2, value);
                    eh = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.eh, value2, eh2);
                }
                while (eh != eh2);
            }
        }
    }
}
