using System.ComponentModel;
using MahApps.Metro.Controls;

namespace Selberex.Categories
{
    /// <summary>
    ///     Interaction logic for CategoryWindow.xaml
    /// </summary>
    public partial class CategoryWindow : MetroWindow
    {
        private readonly CategoryWindowViewModel _viewModel;

        public CategoryWindow(CategoryWindowViewModel viewModel)
        {
            DataContext = viewModel;
            _viewModel = viewModel;
            InitializeComponent();
        }

        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            // Any close request, from the user or from code, is refused while saving and must be
            // repeated once Saving clears.
            if (_viewModel.Saving)
            {
                e.Cancel = true;
            }
        }
    }
}
