/*
 * Hosts the LCD display and gives each instance its own freshly subscribed view model.
 */
using System.Windows.Controls;

namespace Selberex.LCDScreen
{
	public partial class LCDScreen : UserControl
	{
		public LCDScreen() {
			DataContext = new LCDScreenViewModel();
			InitializeComponent();
		}
	}
}
