/*
 * A page whose code-behind only loads the content defined in its XAML.
 */
namespace Selberex.Panes
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SmartSearchExplanationPage.xaml
    /// </summary>
    public partial class SmartSearchExplanationPage : Page
    {
        public SmartSearchExplanationPage()
        {
            this.InitializeComponent();
        }
    }
}
