using System.Windows.Controls;

namespace Selberex.Util
{
    /// <summary>
    ///     Interaction logic for CopyrightPopup.xaml
    /// </summary>
    public partial class CopyrightPopup : UserControl
    {
        public CopyrightPopup()
        {
            InitializeComponent();
        }
    }
}
