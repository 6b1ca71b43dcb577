using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using Selberex.Resources;
using Selberex.Util;
using Selberex.Views;

namespace Selberex.Panes
{
    /// <summary>
    /// The age and size choices that narrow down the rows of a result page. A view binds a list
    /// of option texts and the index chosen from it; every change raises RefreshFilter.
    /// </summary>
    public class FilegroupFilterViewModel : ViewModelBase
    {
        private const long MB = 1024 * 1024;

        /// <summary>
        /// Size ranges in bytes, in the order of SizeOptions; the same ranges the search
        /// predicates offer.
        /// </summary>
        private static readonly long[] MinSizes = { 0, 50 * MB, 500 * MB, 1500 * MB };
        private static readonly long[] MaxSizes = { long.MaxValue, 500 * MB, 1500 * MB, long.MaxValue };

        private int _selectedAgeIndex;
        private int _selectedSizeIndex;

        public FilegroupFilterViewModel()
        {
            AgeOptions = new List<string>
                             {
                                 Strings.FilegroupFilterViewModel_FilegroupFilterViewModel_DontFilterAge,
                                 Strings.FilegroupFilterViewModel_FilegroupFilterViewModel_1Week,
                                 Strings.FilegroupFilterViewModel_FilegroupFilterViewModel_2Weeks,
                                 Strings.FilegroupFilterViewModel_FilegroupFilterViewModel_3Weeks,
                                 Strings.FilegroupFilterViewModel_FilegroupFilterViewModel_4Weeks
                             };
            SizeOptions = new List<string>
                              {
                                  Strings.FilegroupFilterViewModel_FilegroupFilterViewModel_AllSizes,
                                  Strings.DefaultSearchPredicates_Predicates_between_50_MB_and_500_MB,
                                  Strings.DefaultSearchPredicates_Predicates_between_500_MB_and_1500_MB,
                                  Strings.DefaultSearchPredicates_Predicates_more_than_1500_MB
                              };
        }

        public event Action RefreshFilter;

        /// <summary>
        /// Index 0 keeps every age; index n keeps rows posted in the last n weeks.
        /// </summary>
        public IList<string> AgeOptions { get; private set; }

        public IList<string> SizeOptions { get; private set; }

        public int SelectedAgeIndex
        {
            get { return _selectedAgeIndex; }
            set
            {
                _selectedAgeIndex = value;
                RaisePropertyChanged("SelectedAgeIndex");
                OnRefreshFilter();
            }
        }

        public int SelectedSizeIndex
        {
            get { return _selectedSizeIndex; }
            set
            {
                _selectedSizeIndex = value;
                RaisePropertyChanged("SelectedSizeIndex");
                OnRefreshFilter();
            }
        }

        /// <summary>
        /// The filter for the current choices. The "more" row is a button row and always passes.
        /// </summary>
        public IncludeItemDelegate IncludeItemDelegate()
        {
            int weeks = _selectedAgeIndex;
            long minSize = MinSizes[_selectedSizeIndex];
            long maxSize = MaxSizes[_selectedSizeIndex];

            return item =>
                       {
                           if (item is IButtonDataGridItem)
                               return true;

                           var row = (IDataGridItem) item;
                           if (weeks > 0 && row.Date < DateTime.Now.AddDays(-7 * weeks))
                               return false;

                           return row.Size >= minSize && row.Size <= maxSize;
                       };
        }

        private void OnRefreshFilter()
        {
            Action handler = RefreshFilter;
            if (handler != null) handler();
        }
    }
}
