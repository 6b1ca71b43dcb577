using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Selberex.Panes {
    public partial class PictureSearchPage {

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="model">Delegate class for the XAML</param>
        public PictureSearchPage(PictureSearchPageViewModel model) {

            // DataContext is set before InitializeComponent so the bindings resolve against the
            // model as soon as they are created.
            DataContext = model;

            InitializeComponent();

            // SelectedItems cannot be bound, so the selection is handed to the model on each
            // change; the setter refreshes the download command.
            thumbnailList.SelectionChanged += (sender, e) => {
                model.SelectedThumbnails = new ObservableCollection<ThumbnailImage>(thumbnailList.SelectedItems.Cast<ThumbnailImage>());
            };
        }

        #region UI Event handlers

        /// <summary>
        /// Triggered when Enter is pressed in the search box, will notify the binding to run the search
        /// </summary>
        private void SearchBoxOnKeyDown(object sender, KeyEventArgs e) {

            // Both boxes use UpdateSourceTrigger=Explicit, so typing alone never changes the
            // model; only Return pushes the text.
            if (e.Key != Key.Return)
                return;

            // Pushing the value through the binding runs the view model's setter, which starts the
            // search.
            var bindingExpression = searchBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
            bindingExpression.UpdateSource();
        }

        /// <summary>
        /// Triggered when enter is pressed in the current page box
        /// </summary>
        private void CurrentPageBoxOnKeyDown(object sender, KeyEventArgs e) {

            if (e.Key != Key.Return)
                return;

            // Same pattern as the search box: the page number is applied only on Return.
            var bindingExpression = CurrentPageTextBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
            bindingExpression.UpdateSource();
        }
        #endregion
    }
}
