// Stand-in for TaskDialogInterop, which no registry here serves: a small WPF dialog that shows
// the title, main instruction, content, details and footer, a verification check box and the
// command or common buttons, and returns what the user pressed.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace TaskDialogInterop
{
    public enum TaskDialogCommonButtons
    {
        None,
        Close
    }

    public enum VistaTaskDialogIcon
    {
        None,
        Error
    }

    public class TaskDialogOptions
    {
        public Window Owner { get; set; }
        public string Title { get; set; }
        public string MainInstruction { get; set; }
        public string Content { get; set; }
        public string ExpandedInfo { get; set; }
        public string FooterText { get; set; }
        public string VerificationText { get; set; }
        public string[] CommandButtons { get; set; }
        public int? DefaultButtonIndex { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public VistaTaskDialogIcon MainIcon { get; set; }
    }

    public class TaskDialogResult
    {
        /// <summary>Zero-based index of the pressed command button; null when none was pressed.</summary>
        public int? CommandButtonResult { get; internal set; }
        public bool? VerificationChecked { get; internal set; }
    }

    public static class TaskDialog
    {
        public static TaskDialogResult ShowMessage(Window owner, string title, string mainInstruction, string content,
                                                   string expandedInfo, string verificationText, string footerText,
                                                   TaskDialogCommonButtons buttons, VistaTaskDialogIcon mainIcon)
        {
            return Show(new TaskDialogOptions
                {
                    Owner = owner,
                    Title = title,
                    MainInstruction = mainInstruction,
                    Content = content,
                    ExpandedInfo = expandedInfo,
                    VerificationText = verificationText,
                    FooterText = footerText,
                    CommonButtons = buttons,
                    MainIcon = mainIcon
                });
        }

        public static TaskDialogResult Show(TaskDialogOptions options)
        {
            var result = new TaskDialogResult();
            // WPF refuses an owner that has not been shown yet (it has no handle), as while the
            // main window is still being built; such a dialog is centred on the screen instead.
            var owner = options.Owner != null && new WindowInteropHelper(options.Owner).Handle != IntPtr.Zero
                ? options.Owner
                : null;
            var window = new Window
                {
                    Title = options.Title ?? string.Empty,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    MaxWidth = 520,
                    ResizeMode = ResizeMode.NoResize,
                    WindowStartupLocation = owner != null
                        ? WindowStartupLocation.CenterOwner
                        : WindowStartupLocation.CenterScreen,
                    Owner = owner
                };
            var panel = new StackPanel { Margin = new Thickness(16) };
            // The error icon is drawn as a text symbol ahead of the main instruction, whereas the
            // Windows task dialog shows an icon image beside it.
            AddText(panel, options.MainIcon == VistaTaskDialogIcon.Error ? "\u26D4 " + options.MainInstruction : options.MainInstruction, 15, FontWeights.SemiBold);
            AddText(panel, options.Content, 12, FontWeights.Normal);
            if (!string.IsNullOrEmpty(options.ExpandedInfo))
            {
                panel.Children.Add(new Expander
                    {
                        Header = "Details",
                        Margin = new Thickness(0, 8, 0, 0),
                        Content = new TextBox { Text = options.ExpandedInfo, IsReadOnly = true, TextWrapping = TextWrapping.Wrap }
                    });
            }
            CheckBox verification = null;
            if (!string.IsNullOrEmpty(options.VerificationText))
            {
                verification = new CheckBox { Content = options.VerificationText, Margin = new Thickness(0, 12, 0, 0) };
                panel.Children.Add(verification);
            }
            var buttons = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(0, 16, 0, 0)
                };
            var commandButtons = options.CommandButtons ?? new string[0];
            for (var i = 0; i < commandButtons.Length; i++)
            {
                var index = i;
                var button = new Button
                    {
                        Content = commandButtons[i],
                        Margin = new Thickness(8, 0, 0, 0),
                        Padding = new Thickness(12, 4, 12, 4),
                        IsDefault = options.DefaultButtonIndex == i
                    };
                button.Click += delegate
                    {
                        result.CommandButtonResult = index;
                        window.Close();
                    };
                buttons.Children.Add(button);
            }
            // When there are no command buttons, a Close button is added even if CommonButtons is
            // None, whereas the Windows task dialog shows an OK button when no buttons are given.
            // Any other CommonButtons value adds nothing here.
            if (options.CommonButtons == TaskDialogCommonButtons.Close || commandButtons.Length == 0)
            {
                var close = new Button { Content = "Close", IsCancel = true, Margin = new Thickness(8, 0, 0, 0), Padding = new Thickness(12, 4, 12, 4) };
                close.Click += delegate { window.Close(); };
                buttons.Children.Add(close);
            }
            panel.Children.Add(buttons);
            AddText(panel, options.FooterText, 11, FontWeights.Normal);
            window.Content = panel;
            window.ShowDialog();
            result.VerificationChecked = verification != null ? verification.IsChecked : null;
            return result;
        }

        private static void AddText(Panel panel, string text, double size, FontWeight weight)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            panel.Children.Add(new TextBlock
                {
                    Text = text,
                    FontSize = size,
                    FontWeight = weight,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 4, 0, 4)
                });
        }
    }
}
