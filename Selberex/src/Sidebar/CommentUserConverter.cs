/*
 * Converts a comment's user name for display, showing a localized anonymous label when the name is
 * null or empty.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Selberex.Resources;

namespace Selberex.Sidebar
{
    class CommentUserConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!String.IsNullOrEmpty((string)value))
            {
                return value;
            }

            return Strings.CommentUserConverter_Convert_Anonymous;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: converting back throws.
            throw new NotSupportedException();
        }
    }
}
