/*
 * Scales a bound double by Multiplier, which defaults to 1 so an unconfigured converter passes
 * values through unchanged. Only boxed doubles are accepted: an int, a string or null throws, and
 * converting back always throws.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace BelvoNor.Helpers.WPF.Converters
{
    public class MultiplierConverter : ConverterBase, IValueConverter
    {
        public MultiplierConverter()
        {
            Multiplier = 1;
        }

        public double Multiplier { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                // With Multiplier 0.5, a value of 200.0 yields 100.0.
                return ((double)value) * Multiplier;
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
