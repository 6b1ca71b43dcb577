/*
 * Hosts the file group details sidebar, setting the given view model as data context before the
 * XAML is loaded.
 */
using Selberex.Panes;
using log4net;
using Microsoft.VisualBasic;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Selberex.Sidebar
{
	public partial class FilegroupDetailsSidebarPage : Page
	{
		public FilegroupDetailsSidebarPage(FilegroupDetailsSidebarViewModel viewModel)
		{
			base.DataContext = viewModel;
			this.InitializeComponent();
		}
	}
}
