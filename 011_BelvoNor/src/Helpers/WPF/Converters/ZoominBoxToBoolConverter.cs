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
            // Both the value and the parameter are cast, so a value of any other type makes the
            // cast throw. The comparison uses ZoominBox's == operator.
            ZoominBox v1 = (ZoominBox)value;
            ZoominBox v2 = (ZoominBox)parameter;
            return v1 == v2;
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
