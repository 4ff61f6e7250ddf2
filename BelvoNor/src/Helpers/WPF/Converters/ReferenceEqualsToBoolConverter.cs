/*
 * Tests whether bound values are the very same object instance, for both single and multi
 * bindings. The single form compares the value with the ConverterParameter. Converting back
 * returns the parameter when true and Binding.DoNothing when false, so only a checked control
 * writes its parameter to the source.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace BelvoNor.Helpers.WPF.Converters
{
    public class ReferenceEqualsToBoolConverter : ConverterBase, IValueConverter, IMultiValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return object.ReferenceEquals(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing throws if the incoming value is null or not a bool.
            var val = (bool)value;
            if (!val)
            {
                return Binding.DoNothing;
            }
            return parameter;
        }

        #endregion

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Every element is compared with the first by reference. With zero or one values the
            // loop never runs and the result is true; values {a, a, b} give false at index 2.
            for (int i = 1; i < values.Length; i++)
            {
                if (!object.ReferenceEquals(values[0], values[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

        #endregion
    }
}
