using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace Selberex.Panes
{
    /// <summary>
    /// Interaction logic for SearchPage.xaml
    /// </summary>
    public partial class SearchPage : Page
    {
        private readonly SearchPageViewModel _viewModel;

        public SearchPage(SearchPageViewModel viewModel)
        {
            _viewModel = viewModel;
            DataContext = viewModel;
            InitializeComponent();
            // The SelectedItem binding carries only one item, so the full multi-selection is
            // passed on here, as on the browse page.
            dataGrid.SelectionChanged += (object sender, SelectionChangedEventArgs e) =>
            {
                viewModel.SelectedFilegroups = dataGrid.SelectedItems.Cast<IDataGridItem>();
            };
        }

        /// <summary>
        /// Every change in the editor runs the current query again with the new predicates.
        /// </summary>
        private void PredicateEditor_PredicatesUpdated(object sender, EventArgs e)
        {
            _viewModel.PredicatesChanged(((PredicateEditor.PredicateEditor) sender).Results.ToList());
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var grid = (DataGrid) sender;
            // A ContextMenu does not inherit the grid's DataContext, so it is handed over before
            // opening.
            grid.ContextMenu.DataContext = grid.DataContext;
            grid.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            grid.ContextMenu.IsOpen = true;
        }

        // The copyright hint shows while the pointer is on the download entry.
        private void DownloadMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            _viewModel.CopyrightPopup.Show.Execute(null);
        }

        private void DownloadMenuItem_MouseLeave(object sender, MouseEventArgs e)
        {
            _viewModel.CopyrightPopup.Hide.Execute(null);
        }
    }
}
