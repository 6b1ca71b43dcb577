/*
 * Each new locator replaces the shared static DownloadPageViewModel, and every instance returns
 * the latest one.
 */
using Selberex.Panes;
using Ninject;

namespace Selberex.ViewModel {
	public class ViewModelLocator {
		private static DownloadPageViewModel _downloadPage;

		public ViewModelLocator() {
			_downloadPage = new DownloadPageViewModel(App.Kernel);
		}

		public DownloadPageViewModel DownloadPage {
			get { return _downloadPage; }
		}
	}
}
