using System.Windows.Controls;

namespace Selberex.Panes
{
    /// <summary>
    /// Shown in the main frame while the daemon starts.
    /// </summary>
    public partial class StartPage : Page
    {
        public StartPage()
        {
            InitializeComponent();
        }
    }
}
