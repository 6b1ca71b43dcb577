/*
 * A BindingList that sorts its items in place when a bound control asks for a sort. ApplySortCore
 * sorts the backing List<T> with PropertyComparer, records the property and direction, and raises
 * a Reset so bound views reload. RemoveSortCore only clears the flag and leaves the current order
 * as it is.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Selberex.Util
{
    public class SortedBindingList<T> : BindingList<T>
    {
        private bool _isSorted;
        private ListSortDirection _sortDirection;
        private PropertyDescriptor _sortProperty;

        /// <summary>
        /// The given list becomes the backing Items, so a sort reorders that list itself.
        /// </summary>
        public SortedBindingList(List<T> list) : base(list)
        {
        }

        public SortedBindingList() : base()
        {
        }

        protected override ListSortDirection SortDirectionCore
        {
            get { return _sortDirection; }
        }

        protected override PropertyDescriptor SortPropertyCore
        {
            get { return _sortProperty; }
        }

        protected override bool IsSortedCore
        {
            get { return _isSorted; }
        }

        protected override bool SupportsSortingCore
        {
            get { return true; }
        }

        protected override void RemoveSortCore()
        {
            _isSorted = false;
        }

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            // Only apply sorting when prop implements IComparable
            if (prop.PropertyType.GetInterface("IComparable") == null)
            {
                // Types without IComparable leave the order and the sort state unchanged and raise
                // no ListChanged.
                return;
            }

            // The parameterless constructor's Collection<T> base creates a List<T>. A backing list
            // of another type leaves the items unsorted, clears the flag, and still raises the
            // Reset.
            var itemsList = Items as List<T>;
            if (itemsList == null)
            {
                _isSorted = false;
            }
            else
            {
                var comparer = new PropertyComparer<T>(prop.Name, direction);
                itemsList.Sort(comparer);

                _isSorted = true;
                _sortDirection = direction;
                _sortProperty = prop;
            }

            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }
    }
}
