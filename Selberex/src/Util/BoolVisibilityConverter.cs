/*
 * Maps a bool to Visible or Hidden, so a hidden element keeps its layout space, and maps only
 * Visible back to true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Selberex.Util
{
    internal class BoolVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            if ((bool)value)
            {
                return Visibility.Visible;
            }
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Both Hidden and Collapsed convert back to false.
            return (Visibility)value == Visibility.Visible;
        }
    }
}
