/*
 * Stands in a search result grid as a row that offers to load more or all results instead of
 * showing a result. It implements the grid item interfaces with placeholder values: null texts,
 * zero size and counts, hidden visibility and the latest possible date. As a button row it sets up
 * two buttons that call the load actions its owner assigns. NextLoadResultCount appears in the
 * label of the load-more button.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using GalaSoft.MvvmLight.CommandWpf;
using Selberex.Resources;
using Selberex.Views;

namespace Selberex.Search {
    public class MoreDataGridItem : Panes.IDataGridItem, IModelDataGridItem, IButtonDataGridItem {
        public bool IsMoreRow { get; set; }

        public Action LoadMoreCommand { get; set; }

        public Action LoadAllCommand { get; set; }

        /// <summary>
        /// Formatted into the load-more button label by ConfigureButton.
        /// </summary>
        public int NextLoadResultCount { get; set; }

        #region Button properties

        /// <summary>
        /// Constant true, marking this item as a button row.
        /// </summary>
        public bool IsButton {
            get { return true; }
        }

        /// <summary>
        /// The buttons' commands are replaced, so a recycled button runs only this row's loads.
        /// Both commands must be set before a click, or the command throws.
        /// </summary>
        public void ConfigureButton(Button moreButton, Button allButton) {
            moreButton.Content = string.Format(Strings.SearchDataGridItem_ConfigureButton_LoadMoreResults,
                NextLoadResultCount);
            // The lambda reads LoadMoreCommand at click time, so an action assigned after
            // configuring is still used.
            moreButton.Command = new RelayCommand(() => LoadMoreCommand());
            allButton.Content = Strings.SearchDataGridItem_ConfigureButton_LoadAllResults;
            allButton.Command = new RelayCommand(() => LoadAllCommand());
        }

        #endregion

        #region Fake non-IDataGridItem methods

        public Models.Filegroup.MediaTypeEnum MediaType {
            get { return Models.Filegroup.MediaTypeEnum.None; }
        }

        public string Id {
            get { return null; }
        }

        public Visibility Visibility {
            get { return Visibility.Hidden; }
        }

        public string Subject {
            get { return null; }
        }

        public long Size {
            get { return 0; }
        }

        public DateTime Date {
            // DateTime.MaxValue compares later than any real date.
            get { return DateTime.MaxValue; }
        }

        public string NfoFileId {
            get { return null; }
        }

        public int NeedsPassword {
            get { return 0; }
        }

        public float? Rating {
            get { return null; }
        }

        public IEnumerable<Inline> Inlines {
            get { return null; }
        }

        public string Newsgroups {
            get { return null; }
        }

        public string ReadableSize {
            get { return null; }
        }

        public string ReadableAge {
            get { return null; }
        }

        /// <summary>
        /// Virtual, so a derived row can supply its own value; this one reports 0.
        /// </summary>
        public virtual double SortableRating {
            get { return 0; }
        }

        #endregion
    }
}
