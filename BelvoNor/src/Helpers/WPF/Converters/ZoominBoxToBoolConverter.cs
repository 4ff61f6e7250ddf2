/*
 * Casts the value and the converter parameter to ZoominBox and compares them with ==. Converting
 * back returns the parameter box on true and Binding.DoNothing on false, so a set of bound
 * controls selects one box.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using Vallenex.Core.Common.Model;

namespace BelvoNor.Helpers.WPF.Converters
{
    public class ZoominBoxToBoolConverter : ConverterBase, IValueConverter
    {
        public ZoominBoxToBoolConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value of another type throws InvalidCastException, while null passes through the
            // cast.
            ZoominBox box = (ZoominBox)value;
            ZoominBox parameterBox = (ZoominBox)parameter;
            return box == parameterBox;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = (bool)value;
            ZoominBox zval = (ZoominBox)parameter;
            if (!val)
            {
                return Binding.DoNothing;
            }
            return zval;
        }


    }
}
