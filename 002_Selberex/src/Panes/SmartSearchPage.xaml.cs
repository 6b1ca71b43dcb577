using System.Windows;
using System.Windows.Controls;
using Selberex.Services;
using Selberex.ViewModels;

namespace Selberex.Panes
{
	public partial class SmartSearchPage : Page
	{
		private readonly SmartSearchPageViewModel _viewModel;

		public SmartSearchPage(SmartSearchPageViewModel viewModel)
		{
			_viewModel = viewModel;
			// DataContext is set before InitializeComponent so bindings created while the XAML
			// loads already see the view model.
			DataContext = _viewModel;

			InitializeComponent();
		}

		private void DataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
		}

		/// <summary>
		/// Rows are recycled, so this runs again whenever a row scrolls back into view; only the
		/// row whose Id matches the first new file group gets its details opened.
		/// </summary>
		private void dataGrid_LoadingRow(object sender, System.Windows.Controls.DataGridRowEventArgs e)
		{
			var dataItem = e.Row.DataContext as Models.IDataGridItem;
			if (dataItem != null)
			{
				// Display new assets
				if (_viewModel.FirstNewFilegroupId != null)
				{
					// The cast is reached only after the null check, so it never sees a null Id.
					if (dataItem.Id == (int)_viewModel.FirstNewFilegroupId)
					{
						e.Row.DetailsVisibility = System.Windows.Visibility.Visible;
					}
				}
			}
		}

		private void dataGrid_UnloadingRow(object sender, System.Windows.Controls.DataGridRowEventArgs e)
		{
			// Collapsing details on unload keeps a recycled row from carrying open details over to
			// a different item.
			e.Row.DetailsVisibility = System.Windows.Visibility.Collapsed;
		}
	}
}
