/*
 * Turns a row item and its DataGrid into a one-based row number, returned as an invariant-culture
 * string and used only for display.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Selberex.Util
{
    class RowNumberConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null)
                return "";
            var rowObject = values[0];
            var dataGrid = values[1] as DataGrid;
            if (rowObject == null || dataGrid == null)
                return "";
            // IndexOf is zero-based, so the first item gives "1"; an item not in the grid gives -1
            // and shows "0".
            return (dataGrid.Items.IndexOf(rowObject) + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
