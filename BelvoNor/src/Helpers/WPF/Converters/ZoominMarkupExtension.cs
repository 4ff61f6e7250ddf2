/*
 * Value converters that are also markup extensions, so XAML can create one inline. ProvideValue
 * returns the instance itself. Both converters map a value to one of two configurable Visibility
 * values, collapsed and visible by default. ConvertBack throws, so they fit one-way bindings only.
 */
using System;
using System.Windows.Markup;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace BelvoNor.Helpers.WPF.Converters
{
    public class ConverterBase : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    public class ReferenceNullToVisibilityConverter : ConverterBase, IValueConverter
    {
        public ReferenceNullToVisibilityConverter()
        {
            NullValue = Visibility.Collapsed;
            NotNullValue = Visibility.Visible;
        }
        
        public Visibility NullValue
        {
            get;
            set;
        }

        public Visibility NotNullValue
        {
            get;
            set;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-null value, including an empty string, yields NotNullValue.
            return value == null ? NullValue : NotNullValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class CountZeroToVisibilityConverter : ConverterBase, IValueConverter
    {
        public CountZeroToVisibilityConverter()
        {
            ZeroVisibility = Visibility.Collapsed;
            NonZeroVisibility = Visibility.Visible;
        }

        public Visibility ZeroVisibility
        {
            get;
            set;
        }

        public Visibility NonZeroVisibility
        {
            get;
            set;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToInt32 maps null to 0, so null shows ZeroVisibility. "3" becomes 3 and
            // shows NonZeroVisibility. 0.4 rounds to 0, and a non-numeric string throws
            // FormatException.
            int count = System.Convert.ToInt32(value);
            return count == 0 ? ZeroVisibility : NonZeroVisibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
