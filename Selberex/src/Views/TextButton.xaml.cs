/*
 * Code-behind for a user control that exposes Text, Command and Visual as dependency properties so
 * a parent can set or bind them. The control makes itself its own DataContext, so bindings inside
 * its XAML resolve against these properties. Command is handled differently: a property-changed
 * callback copies every new value onto the inner Button.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Selberex.Views
{
    /// <summary>
    /// Interaction logic for TextButton.xaml
    /// </summary>
    public partial class TextButton : UserControl
    {
        public TextButton()
        {
            // Setting DataContext to the control replaces any inherited DataContext, so bindings
            // placed on this control by a parent need an explicit source.
            DataContext = this;
            InitializeComponent();
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(TextButton),
            new PropertyMetadata(default(string)));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(
            "Command",
            typeof(ICommand),
            typeof(TextButton),
            new PropertyMetadata(default(ICommand), CommandPropertyChanged));

        public Visual Visual
        {
            get { return (Visual)GetValue(VisualProperty); }
            set { SetValue(VisualProperty, value); }
        }

        public static readonly DependencyProperty VisualProperty =
            DependencyProperty.Register(
            "Visual",
            typeof(Visual),
            typeof(TextButton),
            new PropertyMetadata(default(Visual)));

        /// <summary>
        /// The static callback casts the owner to TextButton and forwards the new value to the
        /// instance method.
        /// </summary>
        private static void CommandPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var uc = (TextButton)dependencyObject;
            uc.CommandPropertyChanged((ICommand)dependencyPropertyChangedEventArgs.NewValue);
        }

        private void CommandPropertyChanged(ICommand command)
        {
            // The new command, possibly null, replaces whatever the inner Button had before.
            Button.Command = command;
        }
    }
}
