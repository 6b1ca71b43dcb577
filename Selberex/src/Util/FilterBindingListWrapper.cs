/*
 * Keeps a second sorted binding list holding the items of the original that pass the current
 * filter. It is fully rebuilt whenever the original raises ListChanged and whenever the filter is
 * set or cleared.
 */
using System.Windows;

namespace Selberex.Util
{
    public class FilterBindingListWrapper<T>
    {
        private readonly SortedBindingList<T> _originalList;
        private IncludeItemDelegate _filterDelegate;
        private readonly SortedBindingList<T> _filteredList = new SortedBindingList<T>();

        public FilterBindingListWrapper(SortedBindingList<T> originalList)
        {
            _originalList = originalList;
            // Batch changes to the original that suppress their events and then reset cause a
            // single rebuild here.
            _originalList.ListChanged += delegate { Reload(); };
            Reload();
        }

        public SortedBindingList<T> OriginalList
        {
            get { return _originalList; }
        }
        public SortedBindingList<T> FilteredList
        {
            get { return _filteredList; }
        }

        private void Reload()
        {
            // The clear and all the adds are silent, and one reset at the end tells bindings to
            // re-read the whole list.
            _filteredList.RaiseListChangedEvents = false;
            _filteredList.Clear();

            foreach (var item in _originalList)
            {
                // A null filter includes every item.
                if (_filterDelegate == null || _filterDelegate(item))
                {
                        _filteredList.Add(item);
                }
            }

            _filteredList.RaiseListChangedEvents = true;
            _filteredList.ResetBindings();
        }

        public void Filter(IncludeItemDelegate filterDelegate)
        {
            _filterDelegate = filterDelegate;
            Reload();
        }

        public void ClearFilter()
        {
            _filterDelegate = null;
            Reload();
        }
    }
}
