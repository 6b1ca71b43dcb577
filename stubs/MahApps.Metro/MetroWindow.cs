// Stand-in for MahApps.Metro, which no registry here serves: MetroWindow is a plain Window whose
// WindowCommands (the buttons the title bar would show) are placed in a bar above the content, so
// they are part of the visual tree.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty WindowCommandsProperty = DependencyProperty.Register(
            "WindowCommands", typeof(WindowCommands), typeof(MetroWindow), new PropertyMetadata(null, OnChromeChanged));

        private readonly DockPanel _chrome = new DockPanel();
        private readonly ContentControl _presenter = new ContentControl { Focusable = false, IsTabStop = false };
        private bool _building;

        public WindowCommands WindowCommands
        {
            get { return (WindowCommands)GetValue(WindowCommandsProperty); }
            set { SetValue(WindowCommandsProperty, value); }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (!_building)
            {
                Rebuild();
            }
        }

        private static void OnChromeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MetroWindow)d).Rebuild();
        }

        // Wraps the content in a dock panel with the commands on top, once commands are set.
        private void Rebuild()
        {
            if (WindowCommands == null)
            {
                return;
            }
            var content = Content == _chrome ? _presenter.Content : Content;
            _building = true;
            Content = null;
            _chrome.Children.Clear();
            _presenter.Content = null;
            if (WindowCommands.Parent is Panel)
            {
                ((Panel)WindowCommands.Parent).Children.Remove(WindowCommands);
            }
            DockPanel.SetDock(WindowCommands, Dock.Top);
            WindowCommands.HorizontalAlignment = HorizontalAlignment.Right;
            _chrome.Children.Add(WindowCommands);
            _presenter.Content = content;
            _chrome.Children.Add(_presenter);
            Content = _chrome;
            _building = false;
        }
    }

    public class WindowCommands : ItemsControl
    {
        public WindowCommands()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);
        }
    }
}
