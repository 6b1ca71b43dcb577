/*
 * A one-way converter that returns false for null and true for any other value, including empty
 * strings.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Selberex.Util {
	class NullToBoolConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			if (value == null)
				return false;
			return true;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotImplementedException();
		}
	}
}
