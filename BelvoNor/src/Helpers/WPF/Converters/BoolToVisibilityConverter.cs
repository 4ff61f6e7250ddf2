/*
 * Maps a bound value to one of two configurable Visibility values, Visible for true and Collapsed
 * for false by default, and converts back by testing whether the visibility equals TrueValue.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace BelvoNor.Helpers.WPF.Converters
{
    public class BoolToVisibilityConverter : ConverterBase, IValueConverter
    {
        public BoolToVisibilityConverter()
        {
	        TrueValue = Visibility.Visible;
	        FalseValue = Visibility.Collapsed;
        }

        public Visibility TrueValue { get; set; }
        public Visibility FalseValue { get; set; }


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // System.Convert.ToBoolean also accepts convertible values such as the string "True",
            // and a null value gives false, so an unset binding shows FalseValue.
            var val = System.Convert.ToBoolean(value);
            return val ? TrueValue : FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
	        return TrueValue.Equals(value);
        }

    }
}
