/*
 * Tells whether a bound value equals the converter parameter, and converts true back into that
 * parameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PCBA.View.Helpers
{
    public class EnumerationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value yields null, not false.
            return value?.Equals(parameter);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // False or null returns Binding.DoNothing, so the source keeps its value.
            return value?.Equals(true) == true ? parameter : Binding.DoNothing;
        }
    }
}
