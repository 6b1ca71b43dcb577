/*
 * Code-behind for the downloads page: it copies the grid's selected rows into the view model and
 * keeps a per-row number column current. The constructor casts DataContext to
 * DownloadPageViewModel, so one must already be set when it runs. On any change to the Downloads
 * collection, the number cell of each generated row is found by walking the visual tree from row
 * to cells presenter to cell to TextBlock, and its multi-binding is re-evaluated.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Selberex.Models;

namespace Selberex.Panes
{
    using Download = Selberex.Models.Download;

    public partial class DownloadPage : Page
    {
        public DownloadPage()
        {
            InitializeComponent();

            // Cast is deferred, so the view model gets a sequence over the grid's live
            // SelectedItems list rather than a snapshot; a non-Download item would throw only when
            // the sequence is enumerated.
            downloadsDataGrid.SelectionChanged += (d, e) =>
                ((DownloadPageViewModel) DataContext).SelectedDownloads =
                    downloadsDataGrid.SelectedItems.Cast<Download>();

            // The grid's DataContext is inherited from the page, so this is the same view model
            // used in the selection handler.
            var model = (DownloadPageViewModel) downloadsDataGrid.DataContext;

            model.Downloads.CollectionChanged += DownloadsCollectionChanged;
        }

        /// <summary>
        /// The row number binds to the item and its DataGrid, and neither changes on insert or
        /// remove, so every row is refreshed on any collection change.
        /// </summary>
        private void DownloadsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The sender must be the ObservableCollection itself, because this cast throws for any
            // other sender.
            var collection = (ObservableCollection<Download>) sender;

            for (var i = 0; i < collection.Count; i++)
            {
                UpdateNumberBindingAtIndex(i);
            }
        }

        private void UpdateNumberBindingAtIndex(int index)
        {
            // -1 is the usual not-found index, so nothing in the grid is touched.
            if (index == -1)
            {
                return;
            }

            // Rows that are virtualized or not yet generated have no container, so they are
            // skipped here.
            var o = downloadsDataGrid.ItemContainerGenerator.ContainerFromIndex(index);
            if (o == null)
            {
                return;
            }

            // The cells presenter holds one container per column in display order, so
            // NumberColumn.DisplayIndex selects the number cell even after the columns are
            // reordered.
            var dataGridCell =
                (DataGridCell)
                    FindVisualChild<DataGridCellsPresenter>(o).ItemContainerGenerator.ContainerFromIndex(
                        NumberColumn.DisplayIndex);
            // The expression is null when the TextBlock's text is not multi-bound. Otherwise
            // UpdateTarget re-runs the binding against its current sources and refreshes the shown
            // number without writing to any source.
            var beb = BindingOperations.GetMultiBindingExpression(FindVisualChild<TextBlock>(dataGridCell),
                TextBlock.TextProperty);
            if (beb != null)
            {
                beb.UpdateTarget();
            }
        }

        /// <summary>
        /// Depth-first, pre-order search: each child is tested before its own descendants, so the
        /// first match in visual order is returned, and null when the subtree has none.
        /// </summary>
        private TChildItem FindVisualChild<TChildItem>(DependencyObject obj)
           where TChildItem : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is TChildItem)
                    return (TChildItem)child;

                var childOfChild = FindVisualChild<TChildItem>(child);
                if (childOfChild != null)
                    return childOfChild;
            }

            return null;
        }
    }
}
