/*
 * Sets the given view model as the window's data context, then loads the layout defined in XAML
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace Selberex.Preferences
{
    public partial class SettingsWindow
    {
        public SettingsWindow(SettingsWindowViewModel settingsWindowViewModel)
        {
            DataContext = settingsWindowViewModel;
            InitializeComponent();
        }
    }
}
