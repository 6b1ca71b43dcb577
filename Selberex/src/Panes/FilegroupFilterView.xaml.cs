using System.Windows.Controls;

namespace Selberex.Panes
{
    /// <summary>
    /// The age and size choices of a result page; its DataContext is the page's
    /// FilegroupFilterViewModel.
    /// </summary>
    public partial class FilegroupFilterView : UserControl
    {
        public FilegroupFilterView()
        {
            InitializeComponent();
        }
    }
}
