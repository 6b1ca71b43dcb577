/*
 * Pairs a view model holding a single fixed URI with a page that takes it as DataContext before
 * InitializeComponent loads the XAML content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Selberex.Resources;

namespace Selberex.Panes
{
	public class WebPageViewModel : GalaSoft.MvvmLight.ViewModelBase
	{
		public WebPageViewModel(Uri uri)
		{
			Uri = uri;
		}

		public Uri Uri { get; private set; }
	}

	public partial class WebPage : Page
	{
		public WebPage(WebPageViewModel viewModel)
		{
			DataContext = viewModel;
			InitializeComponent();
		}
	}
}
