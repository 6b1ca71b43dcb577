/*
 * A window whose view model is passed in, set as its data context and given a reference back to
 * the window.
 */
namespace Selberex.NZB
{
    using MahApps.Metro.Controls;

    public partial class NzbFileChooser : MetroWindow
    {
        public NzbFileChooser(NzbFileChooserViewModel nzbFileChooserViewModel)
        {
            this.DataContext = nzbFileChooserViewModel;
            // This is set before InitializeComponent, so the view model already holds the window
            // while the XAML content loads.
            nzbFileChooserViewModel.Window = this;
            this.InitializeComponent();
        }
    }
}
