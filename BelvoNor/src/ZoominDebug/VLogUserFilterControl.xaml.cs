/*
 * Backs a WPF control that holds a VLogUserFilter in a dependency property and offers select-all
 * and select-none commands for it. With no parameter, a command calls SetAll on the level filter
 * and on each type filter. With a VLogTypeLevelFilter parameter, it sets only that entry's four
 * levels.
 */
using System.Windows;
using Bratatra.Core.Log;
using BelvoNor.Helpers.WPF;

namespace BelvoNor.ZoominDebug
{
    public partial class VLogUserFilterControl
    {
        /// <summary>
        /// The default is null, so Filters stays null until it is bound or set;
        /// FiltersPropertyChanged runs on each change of its value.
        /// </summary>
        public static readonly DependencyProperty FiltersProperty =
            DependencyProperty.Register("Filters", typeof(VLogUserFilter), typeof(VLogUserFilterControl),
                                        new FrameworkPropertyMetadata(null, FiltersPropertyChanged));

        public VLogUserFilterControl()
        {
            InitializeComponent();
        }

        public VLogUserFilter Filters
        {
            get { return (VLogUserFilter)GetValue(FiltersProperty); }
            set { SetValue(FiltersProperty, value); }
        }

        /// <summary>
        /// WPF requires a static callback, so this one casts the owner, which is always this
        /// control type because the property is registered on it, and hands the change to the
        /// instance handler.
        /// </summary>
        private static void FiltersPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var ctl = (VLogUserFilterControl)source;
            ctl.FiltersPropertyChanged(args);
        }

        private void FiltersPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
        }

        private DelegateCommand _selall;
        /// <summary>
        /// The command is created on first read and then cached, so every binding gets the same
        /// instance.
        /// </summary>
        public DelegateCommand SelectAllCommand { get { return _selall ?? (_selall = new DelegateCommand(ExecuteSelectAllCommand)); } }
        private void ExecuteSelectAllCommand(object parameter)
        {
            // A null parameter applies to the whole filter, so Filters must be non-null here.
            if (parameter == null)
            {
                Filters.LevelFilter.SetAll(true);
                foreach (var f in Filters.TypeFilters)
                    f.SetAll(true);
            }
            else
            {
                // A parameter of any other type does nothing.
                var typeFilter = parameter as VLogTypeLevelFilter;
                if (typeFilter != null)
                {
                    typeFilter.Debug = true;
                    typeFilter.Info = true;
                    typeFilter.Warning = true;
                    typeFilter.Error = true;
                }
            }
        }

        private DelegateCommand _selnone;
        public DelegateCommand SelectNoneCommand { get { return _selnone ?? (_selnone = new DelegateCommand(ExcecuteSelectNoneCommand)); } }
        private void ExcecuteSelectNoneCommand(object parameter)
        {
            if (parameter == null)
            {
                Filters.LevelFilter.SetAll(false);
                foreach (var f in Filters.TypeFilters)
                    f.SetAll(false);
            }
            else
            {
                var typeFilter = parameter as VLogTypeLevelFilter;
                if (typeFilter != null)
                {
                    typeFilter.Debug = false;
                    typeFilter.Info = false;
                    typeFilter.Warning = false;
                    typeFilter.Error = false;
                }
            }
        }
    }
}
