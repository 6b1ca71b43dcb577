using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace Selberex.Panes
{
    /// <summary>
    /// Interaktionslogik für BrowsePage.xaml
    /// </summary>
    public partial class BrowsePage : Page
    {
        public BrowsePage(BrowsePageViewModel viewModel)
        {
            // Set before InitializeComponent, so the XAML's bindings find the view model as soon
            // as the elements are created.
            DataContext = viewModel;
            InitializeComponent();
            dataGrid.SelectionChanged += (object sender, SelectionChangedEventArgs e) => 
            { 
                // Each selection change replaces SelectedFilegroups with a deferred Cast over the
                // grid's live SelectedItems, so it reflects the selection when it is enumerated.
                viewModel.SelectedFilegroups = 
                    dataGrid.SelectedItems.Cast<FilegroupDataGridItem>();
            };
        }

        
        private void CurrentPageBoxOnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }
            // Return pushes the typed text into the bound source at once, without waiting for the
            // binding's own update trigger.
            var binding = CurrentPageTextBox.GetBindingExpression(TextBox.TextProperty);
            binding.UpdateSource();
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var grid = (DataGrid) sender;
            // A ContextMenu opens in its own popup and does not inherit the grid's DataContext, so
            // it is copied here for the menu's bindings to reach the view model.
            grid.ContextMenu.DataContext = grid.DataContext;
            grid.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            grid.ContextMenu.IsOpen = true;
        }

        // The copyright hint shows while the pointer is on the download entry.
        private void DownloadMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            ((BrowsePageViewModel) DataContext).CopyrightPopup.Show.Execute(null);
        }

        /// <summary>
        /// Counterpart of MouseEnter, which hides the hint once the pointer leaves the entry.
        /// </summary>
        private void DownloadMenuItem_MouseLeave(object sender, MouseEventArgs e)
        {
            ((BrowsePageViewModel) DataContext).CopyrightPopup.Hide.Execute(null);
        }
    }
}
