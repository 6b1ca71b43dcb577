using System.Windows.Controls;

namespace Selberex.Panes
{
    /// <summary>
    /// Interaction logic for LibraryPage.xaml
    /// </summary>
    public partial class LibraryPage : Page
    {
        private readonly LibraryPageViewModel _viewModel;

        public LibraryPage(LibraryPageViewModel viewModel)
        {
            _viewModel = viewModel;
            // MainWindowViewModel reads the view model back from DataContext.
            DataContext = viewModel;
            InitializeComponent();
        }

        /// <summary>
        /// When the list is scrolled to its end, or its entries do not fill it, the next page is
        /// asked for; LoadMoreEntries itself ignores calls while a page is loading or none is left.
        /// </summary>
        private void LibraryEntries_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.VerticalOffset + e.ViewportHeight >= e.ExtentHeight)
            {
                _viewModel.LoadMoreEntries();
            }
        }
    }
}
