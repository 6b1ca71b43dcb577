/*
 * User control that shows a download's error text with retry and details buttons, re-raises each
 * button click as a public event for the hosting view, and recolours the description through its
 * TextColor property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Selberex.Views {
  public partial class DownloadErrorView : UserControl, IDownloadViewText {
    /// <summary>
    /// The change callback runs only when TextColor changes, so the default black is never pushed
    /// to the label; it keeps its XAML foreground until a value is set or bound.
    /// </summary>
    public static readonly DependencyProperty TextColorProperty = DependencyProperty.Register("TextColor", typeof (Brush),
      typeof (DownloadErrorView),
      new PropertyMetadata(Brushes.Black, PropertyChangedCallback));

    public DownloadErrorView() {
      InitializeComponent();
    }

    public Visibility ResumeButtonVisible {
      get {
        return RetryButton.Visibility;
      }
      set {
        RetryButton.Visibility = value;
      }
    }

    public object DescriptionText {
      get {
        return DescriptionLabel.Text;
      }
      set {
        // Any object is accepted and stored as its ToString() text, so a null value throws here.
        DescriptionLabel.Text = value.ToString();
      }
    }

    private static void PropertyChangedCallback(DependencyObject o, DependencyPropertyChangedEventArgs args) {
      var view = (DownloadErrorView) o;
      view.DescriptionLabel.Foreground = (Brush) args.NewValue;
    }

    public event RoutedEventHandler RetryButtonClick;

    private void OnRetryButtonClick(object sender, RoutedEventArgs e) {
      // Copying the delegate first means an unsubscribe between the check and the call cannot
      // leave a null handler.
      var handler = RetryButtonClick;
      if (handler != null) handler(sender, e);
    }

    public event RoutedEventHandler DetailButtonClick;

    private void OnDetailButtonClick(object sender, RoutedEventArgs e) {
      var handler = DetailButtonClick;
      if (handler != null) handler(sender, e);
    }

    private void ErrorButton_Click(object sender, RoutedEventArgs e) {
      OnDetailButtonClick(sender ,e);
    }

    private void RetryButton_Click(object sender, RoutedEventArgs e) {
      OnRetryButtonClick(sender, e);
    }
  }
}
