using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Selberex.Panes
{
	public partial class SmartSearchPage : Page
	{
		private readonly SmartSearchPageViewModel _viewModel;

		public SmartSearchPage(SmartSearchPageViewModel viewModel)
		{
			_viewModel = viewModel;
			DataContext = _viewModel;

			InitializeComponent();
			// The SelectedItem binding carries only one item, so the full multi-selection is
			// passed on here, as on the browse page.
			dataGrid.SelectionChanged += (object sender, SelectionChangedEventArgs e) =>
			{
				viewModel.SelectedFilegroups = dataGrid.SelectedItems.Cast<IDataGridItem>();
			};
		}

		private void DataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			var grid = (DataGrid) sender;
			// A context menu lies outside the grid's visual tree, so it gets the grid's
			// DataContext here to let its bindings reach the view model.
			grid.ContextMenu.DataContext = grid.DataContext;
			grid.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
			grid.ContextMenu.IsOpen = true;
		}

		// The copyright hint shows while the pointer is on the download entry.
		private void DownloadMenuItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			_viewModel.CopyrightPopup.Show.Execute(null);
		}

		private void DownloadMenuItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			_viewModel.CopyrightPopup.Hide.Execute(null);
		}

		private void dataGrid_LoadingRow(object sender, System.Windows.Controls.DataGridRowEventArgs e)
		{
			var dataItem = e.Row.DataContext as IDataGridItem;
			if (dataItem != null)
			{
				// Display new assets
				if (_viewModel.FirstNewFilegroupId != null)
				{
					if (dataItem.Id == _viewModel.FirstNewFilegroupId)
					{
						e.Row.DetailsVisibility = System.Windows.Visibility.Visible;
					}
				}
			}
		}

		private void dataGrid_UnloadingRow(object sender, System.Windows.Controls.DataGridRowEventArgs e)
		{
			// Rows may be reused for other items, so details are collapsed on unload to stop an
			// expanded state from carrying over.
			e.Row.DetailsVisibility = System.Windows.Visibility.Collapsed;
		}
	}
}
