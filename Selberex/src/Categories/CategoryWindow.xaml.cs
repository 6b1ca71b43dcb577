/*
 * Hosts the category editor: the view model becomes the data context, closing is refused while the
 * view model reports a save in progress, and selection changes in both newsgroup lists are copied
 * into the view model's matching collections.
 */
using System.ComponentModel;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Selberex.Panes;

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
            // Cancelling the close keeps the window open until Saving turns false.
            if (_viewModel.Saving)
            {
                e.Cancel = true;
            }
        }

        // Keeps the view model's selection collections in step with the lists' SelectedItems.
        private void NewsgroupList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any list other than chosenList is treated as the original list.
            var selected = sender == chosenList ? _viewModel.SelectedChosenNewsgroups : _viewModel.SelectedOriginalNewsgroups;
            foreach (Newsgroup newsgroup in e.RemovedItems)
            {
                selected.Remove(newsgroup);
            }
            foreach (Newsgroup newsgroup in e.AddedItems)
            {
                selected.Add(newsgroup);
            }
        }
    }
}
