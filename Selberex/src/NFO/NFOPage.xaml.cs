/*
 * Uses the NFO view model as the page's data context, tells that model whenever the control
 * unloads, and forwards left-button presses on its button to the model's close action.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Selberex.NFO
{
    /// <summary>
    /// Interaction logic for NFOPage.xaml
    /// </summary>
    public partial class NfoPage : UserControl
    {
        public NfoPage(NfoPageViewModel pageViewModel)
        {
            DataContext = pageViewModel;
            InitializeComponent();
            Unloaded += delegate { pageViewModel.Unloaded(); };
        }

        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Presses of other mouse buttons are ignored.
            if (e.ChangedButton != MouseButton.Left) return;
            var nfoPageViewModel = (NfoPageViewModel)DataContext;
            nfoPageViewModel.CloseAction();
        }
    }
}
