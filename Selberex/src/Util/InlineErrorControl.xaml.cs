/*
 * Shows an inline error with a title, a description, optional details and an optional retry
 * command, each exposed as a dependency property so XAML can bind them. Each property's change
 * callback pushes the new value into a named element from the XAML part. Details and RetryAction
 * also toggle their buttons' visibility. The details text is copied into the popup only when the
 * details button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Selberex.Util
{
    public partial class InlineErrorControl : UserControl
    {
        /// <summary>
        /// InitializeComponent creates the named elements that the change callbacks write to.
        /// </summary>
        public InlineErrorControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The default is null, and the callback runs only on an actual change, so the label keeps
        /// its XAML content until Title is first set.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof (string), typeof (InlineErrorControl),
                                        new PropertyMetadata(null, TitlePropertyChanged));

        /// <summary>
        /// A single static callback serves all instances and casts the sender back to the control
        /// that changed.
        /// </summary>
        private static void TitlePropertyChanged(DependencyObject dependencyObject,
                                                 DependencyPropertyChangedEventArgs e)
        {
            ((InlineErrorControl) dependencyObject).TitleDidChange((string) e.NewValue);
        }

        private void TitleDidChange(string newTitle)
        {
            title.Content = newTitle;
        }

        public string Title
        {
            get { return (string) GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof (string), typeof (InlineErrorControl),
                                        new PropertyMetadata(null, DescriptionPropertyChanged));

        private static void DescriptionPropertyChanged(DependencyObject dependencyObject,
                                                       DependencyPropertyChangedEventArgs e)
        {
            ((InlineErrorControl) dependencyObject).DescriptionDidChange((string) e.NewValue);
        }

        private void DescriptionDidChange(string newDescription)
        {
            description.Text = newDescription;
        }

        public string Description
        {
            get { return (string) GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public static readonly DependencyProperty DetailsProperty =
            DependencyProperty.Register("Details", typeof (string), typeof (InlineErrorControl),
                                        new PropertyMetadata(null, DetailsPropertyChanged));

        private static void DetailsPropertyChanged(DependencyObject dependencyObject,
                                                   DependencyPropertyChangedEventArgs e)
        {
            ((InlineErrorControl) dependencyObject).DetailsDidChange((string) e.NewValue);
        }

        private void DetailsDidChange(string newDetails)
        {
            // Only null hides the button; an empty string still counts as details. Collapsed also
            // removes the button from layout.
            detailsButton.Visibility = newDetails != null ? Visibility.Visible : Visibility.Collapsed;
        }

        public string Details
        {
            get { return (string) GetValue(DetailsProperty); }
            set { SetValue(DetailsProperty, value); }
        }

        public static readonly DependencyProperty RetryActionProperty =
            DependencyProperty.Register("RetryAction", typeof (ICommand), typeof (InlineErrorControl),
                                        new PropertyMetadata(null, RetryActionPropertyChanged));

        private static void RetryActionPropertyChanged(DependencyObject dependencyObject,
                                                       DependencyPropertyChangedEventArgs e)
        {
            ((InlineErrorControl) dependencyObject).RetryActionDidChange((ICommand) e.NewValue);
        }

        private void RetryActionDidChange(ICommand newRetryAction)
        {
            // Hidden keeps the retry button's layout space, unlike the Collapsed details button,
            // and a null command also clears the binding to the previous command.
            retryButton.Visibility = newRetryAction != null ? Visibility.Visible : Visibility.Hidden;
            retryButton.Command = newRetryAction;
        }

        public ICommand RetryAction
        {
            get { return (ICommand) GetValue(RetryActionProperty); }
            set { SetValue(RetryActionProperty, value); }
        }

        /// <summary>
        /// Details is read at click time, so later changes while the popup is open do not update
        /// its text.
        /// </summary>
        private void DetailsButtonClick(object sender, RoutedEventArgs e)
        {
            detailsTextBox.Text = Details;
            detailsPopup.IsOpen = true;
        }
    }
}
