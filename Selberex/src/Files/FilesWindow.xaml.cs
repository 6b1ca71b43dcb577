/*
 * Code-behind for a window that shows a single FilesPage for the given file group.
 */
using MahApps.Metro.Controls;
using Ninject;

namespace Selberex.Files
{
	/// <summary>
	///     Interaction logic for FilesWindow.xaml
	/// </summary>
	public partial class FilesWindow : MetroWindow
	{
		public FilesWindow(IKernel kernel, string filegroupId, string filegroupSubject)
		{
			// The frame must exist before it can navigate, so the layout is loaded first.
			InitializeComponent();
			frame1.Navigate(new FilesPage(new FilesPageViewModel(kernel, filegroupId, filegroupSubject)));
		}
	}
}
