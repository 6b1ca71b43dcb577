using System.Windows;

namespace Selberex.Util
{
    /// <summary>
    /// The offer popup; its buttons close it through SuperCCSpecialDialogViewModel.
    /// </summary>
    public partial class SuperCCSpecialDialog : Window
    {
        public SuperCCSpecialDialog(string url)
        {
            DataContext = new SuperCCSpecialDialogViewModel(this, url);
            InitializeComponent();
        }
    }
}
