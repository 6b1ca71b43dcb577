using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;

namespace Selberex.Panes
{
    public partial class PictureBrowsePage
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="PictureBrowsePage"/> class.
        /// </summary>
        /// <param name="pictureBrowsePageViewModel">The picture browse page view model.</param>
        public PictureBrowsePage(PictureBrowsePageViewModel pictureBrowsePageViewModel)
        {
            // The DataContext is set before InitializeComponent so the CurrentPage binding finds
            // the view model on load.
            DataContext = pictureBrowsePageViewModel;
            InitializeComponent();

            // SelectedItems cannot be bound, so the selection is handed to the model on each
            // change; the setter refreshes the download command.
            thumbnailList.SelectionChanged += (sender, e) =>
            {
                pictureBrowsePageViewModel.SelectedThumbnails = new ObservableCollection<ThumbnailImage>(thumbnailList.SelectedItems.Cast<ThumbnailImage>());
            };
        }
        #endregion constructor
        #region Model/View

        /// <summary>
        /// Event Handler for keyboard input on CurrentPage Textbox.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void CurrentPageBoxOnKeyDown(object sender, KeyEventArgs e)
        {
            // this will update the binding source
            // of the CurrentPage in the ViewModel after the return key
            if (e.Key != Key.Return)
            {
                return;
            }
            // The binding uses UpdateSourceTrigger=Explicit, so the typed number reaches the view
            // model only on Return. Otherwise a search would start on every keystroke.
            var bindingExpression = CurrentPageTextBox.GetBindingExpression(TextBox.TextProperty);
            if (bindingExpression != null) bindingExpression.UpdateSource();
        }
        #endregion Model/View
    }
}
