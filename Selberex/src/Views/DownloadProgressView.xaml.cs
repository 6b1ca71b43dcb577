/*
 * Shows a download's description, detail text and progress by reading and writing the named XAML
 * controls directly, and passes its status button's click on to subscribers through
 * StatusButtonClick.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Selberex.Views
{
    /// <summary>
    /// Interaction logic for DownloadProgressView.xaml
    /// </summary>
    public partial class DownloadProgressView : UserControl, IDownloadViewText, IDownloadViewDetailText
    {
        /// <summary>
        /// The callback recolors both labels, and it runs only when TextColor changes. The default
        /// is black.
        /// </summary>
        public static readonly DependencyProperty TextColorProperty = DependencyProperty
            .Register( "TextColor", typeof( Brush ), typeof( DownloadProgressView ), new PropertyMetadata( Brushes.Black, (o, args) =>
            {
                var view = (DownloadProgressView) o;
                view.DescriptionLabel.Foreground = (Brush) args.NewValue;
                view.DetailLabel.Foreground = (Brush) args.NewValue;
            } ) );

        public double Progress
        {
            get { return ProgressBar.Value;  }
            set { ProgressBar.Value = value; }
        }

        #region IDownloadViewDetailText Members

        /// <summary>
        /// The setter casts to string, so a value that is not a string throws. The same value also
        /// becomes the tooltip.
        /// </summary>
        public object DetailText {
            get { return DetailLabel.Text; }
            set {
                DetailLabel.Text = (string)value;
                DetailLabel.ToolTip = value;
            }
        }

        #endregion

        #region IDownloadViewText Members

        public object DescriptionText
        {
            get { return DescriptionLabel.Text; }
            set { DescriptionLabel.Text = (string) value; }
        }

        #endregion
        
        public DownloadProgressView()
        {
            InitializeComponent();
        }
        public event RoutedEventHandler StatusButtonClick;

        private void OnStatusButtonClick(object sender, RoutedEventArgs e)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave it null.
            var handler = StatusButtonClick;
            if (handler != null) handler(sender, e);
        }

        private void StatusButton_Click(object sender, RoutedEventArgs e)
        {
            OnStatusButtonClick(sender, e);
        }
    }
}
