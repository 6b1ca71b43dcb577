/*
 * Code-behind for a download status view. It exposes the label content as DescriptionText and
 * provides a TextColor dependency property that recolours the label. It re-raises the status
 * button's clicks as its own StatusButtonClick event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Selberex.Views {
	public partial class DownloadPreparingView : IDownloadViewText
	{
		public DownloadPreparingView() {
			InitializeComponent();
		}

		/// <summary>
		/// The callback runs only when the value changes, so the black default is never pushed to
		/// the label by this property.
		/// </summary>
		public static readonly DependencyProperty TextColorProperty = DependencyProperty.Register(
			"TextColor", typeof(Brush), typeof(DownloadPreparingView),
			new PropertyMetadata(Brushes.Black, (o, args) =>
			{
				var view = (DownloadPreparingView)o;
				view.DescriptionLabel.Foreground = (Brush) args.NewValue;
			}));

		public object DescriptionText {
			get { return DescriptionLabel.Content; }
			set { DescriptionLabel.Content = value; }
		}


		public event RoutedEventHandler StatusButtonClick;
		private void OnStatusButtonClick(object sender, RoutedEventArgs e)
		{
			// Copying to a local keeps the null check and the call on the same delegate even if a
			// handler unsubscribes in between. The sender passed on is the button, not the view.
			RoutedEventHandler handler = StatusButtonClick;
			if (handler != null) handler(sender, e);
		}
		private void StatusButton_Click(object sender, RoutedEventArgs e)
		{
			OnStatusButtonClick(sender, e);
		}
	}
}
