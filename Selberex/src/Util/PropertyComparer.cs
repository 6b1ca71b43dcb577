/*
 * Compares two objects by the value of one public property read through reflection, using
 * Comparer.Default, and swaps the argument order for descending. For example, in Descending order
 * the values 3 and 5 give Compare(5, 3), a positive result, so 5 sorts first.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Selberex.Util
{
    public class PropertyComparer<T> : IComparer<T>
    {
        public PropertyComparer(string propName, ListSortDirection direction)
        {
            PropInfo = typeof (T).GetProperty(propName);
            Direction = direction;
        }

        private PropertyInfo PropInfo { get; set; }
        private ListSortDirection Direction { get; set; }

        public int Compare(T x, T y)
        {
            object o1 = PropInfo.GetValue(x, null);
            object o2 = PropInfo.GetValue(y, null);

            if (Direction == ListSortDirection.Ascending)
            {
                return Comparer.Default.Compare(o1, o2);
            }
            return Comparer.Default.Compare(o2, o1);
        }
    }
}
