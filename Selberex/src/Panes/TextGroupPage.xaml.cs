/*
 * Page whose DataContext is set to the given view model before InitializeComponent builds the XAML
 * content.
 */
using System.Windows;
using System.Windows.Controls;
using Selberex.Messages;
using Selberex.Models;

namespace Selberex.Panes
{
	/// <summary>
	/// Interaction logic for TextGroupPage.xaml
	/// </summary>
	public partial class TextGroupPage : Page
	{
		public TextGroupPage(TextGroupViewModel model)
		{
			DataContext = model;
			InitializeComponent();
		}
	}
}
