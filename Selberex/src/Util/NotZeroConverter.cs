/*
 * A one-way converter that returns false when the bound value, unboxed as an int, is zero, and
 * true otherwise.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Selberex.Util {
	class NotZeroConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			if ((int)value == 0)
				return false;
			return true;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotImplementedException();
		}
	}
}
