/*
 * Shows a filegroup's files in a grid bound to the given view model, pushes the grid's selection
 * into the model on each change, and opens the grid's context menu at the pointer on double-click.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using Selberex.Download;

namespace Selberex.Files {
    public partial class FilesPage : Page {
        public FilesPage(
            FilesPageViewModel viewModel
            ) {
            DataContext = viewModel;

            InitializeComponent();

            // The whole selection is read again on every change. The cast fails if a selected item
            // is not a FileDataGridItem.
            dataGrid.SelectionChanged += (object sender, SelectionChangedEventArgs e) => {
                viewModel.SelectedFiles = dataGrid.SelectedItems.Cast<FileDataGridItem>();
            };
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            var dataGrid = (DataGrid) sender;
            // The menu gets the grid's data context so that its bindings reach the view model.
            dataGrid.ContextMenu.DataContext = dataGrid.DataContext;
            dataGrid.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            dataGrid.ContextMenu.IsOpen = true;
        }

        // The copyright notice shows while the mouse is over a row's download button.
        private void DownloadButton_MouseEnter(object sender, MouseEventArgs e) {
            ((FilesPageViewModel) DataContext).ShowCopyrightPopup.Execute(null);
        }

        private void DownloadButton_MouseLeave(object sender, MouseEventArgs e) {
            ((FilesPageViewModel) DataContext).HideCopyrightPopup.Execute(null);
        }
    }
}
