using System.Windows;

namespace Selberex.Messages
{
	/// <summary>
	/// Fired to request staring a new child page transition to a new page.
	/// </summary>
	internal class MainPaneNavigationMessage
	{
		/// <summary>
		/// NewPage becomes the page the main pane moves to.
		/// </summary>
		public MainPaneNavigationMessage(FrameworkElement newPage) {
			NewPage = newPage;
		}

		public FrameworkElement NewPage { get; set; }
	}
}
