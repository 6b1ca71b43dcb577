using System;
using System.Globalization;
using System.Windows.Data;

namespace Selberex.Util
{
    /// <summary>
    /// Converts text to whether it has visible content. For example, "abc" gives true, while "  ",
    /// null or any non-string gives false.
    /// </summary>
    class StringEmptyBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return false;
            if (!(value is string)) return false;

            return !string.IsNullOrWhiteSpace((string) value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion back is unsupported, so only one-way bindings can use it.
            throw new NotImplementedException();
        }
    }
}
