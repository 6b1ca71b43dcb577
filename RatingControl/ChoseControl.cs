/*
 * Shows a horizontal row of image buttons, one per Option, and frames the selected one. Assigning
 * Options clears and rebuilds the buttons, each wrapped in a Border whose Tag holds its Option.
 * Assigning SelectedOption only repaints the borders. A click goes through Choose, which sets
 * SelectedOption first and then raises OptionSelected with the clicked Option. Borders and the
 * selection are matched by OptionName, not by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RatingControl
{
    public delegate void OptionSelectedHandler(object sender, OptionSelectedEventArgs args);

    public class OptionSelectedEventArgs : EventArgs
    {
        public OptionSelectedEventArgs(Option selectedOption)
        {
            SelectedOption = selectedOption;
        }

        public Option SelectedOption { get; private set; }
    }

    /// <summary>
    /// Shows its Options as images in a row and marks the selected one. Setting SelectedOption or
    /// SelectedOptionName from code only changes the mark; a click by the user also raises
    /// OptionSelected. Options are matched by OptionName, so a new Option with the same name
    /// selects the listed one.
    /// </summary>
    public class ChoseControl : UserControl
    {
        /// <summary>
        /// Only assigning a different list reaches OnOptionsChanged; adding to or removing from the
        /// list already set leaves the buttons as they were.
        /// </summary>
        public static readonly DependencyProperty OptionsProperty = DependencyProperty.Register(
            "Options", typeof(IList<Option>), typeof(ChoseControl), new PropertyMetadata(null, OnOptionsChanged));

        /// <summary>
        /// Two-way by default, so a bound source receives the Option set by a click.
        /// </summary>
        public static readonly DependencyProperty SelectedOptionProperty = DependencyProperty.Register(
            "SelectedOption", typeof(Option), typeof(ChoseControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectionChanged));

        private readonly StackPanel _panel = new StackPanel { Orientation = Orientation.Horizontal };
        /// <summary>
        /// Holds the same Borders as _panel.Children, in the same order, so MarkSelection reaches
        /// each Option through Tag.
        /// </summary>
        private readonly List<Border> _borders = new List<Border>();

        public ChoseControl()
        {
            Content = _panel;
        }

        public event OptionSelectedHandler OptionSelected;

        public IList<Option> Options
        {
            get { return (IList<Option>)GetValue(OptionsProperty); }
            set { SetValue(OptionsProperty, value); }
        }

        public Option SelectedOption
        {
            get { return (Option)GetValue(SelectedOptionProperty); }
            set { SetValue(SelectedOptionProperty, value); }
        }

        public string SelectedOptionName
        {
            get { return SelectedOption != null ? SelectedOption.OptionName : null; }
            set
            {
                // Without Options, or when no Option has the given name, FirstOrDefault yields
                // null and the selection is cleared. For example, setting "x" with options "a" and
                // "b" leaves no border framed.
                var options = Options ?? new List<Option>();
                SelectedOption = options.FirstOrDefault(o => o.OptionName == value);
            }
        }

        private static void OnOptionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ChoseControl)d).BuildButtons();
        }

        private static void OnSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ChoseControl)d).MarkSelection();
        }

        private void BuildButtons()
        {
            _panel.Children.Clear();
            _borders.Clear();
            foreach (var option in Options ?? new List<Option>())
            {
                // A local copy per pass, so each click handler keeps its own Option rather than
                // the loop variable.
                var chosen = option;
                var button = new Button
                    {
                        Content = new Image { Source = option.Image, Width = 16, Height = 16 },
                        ToolTip = option.OptionName,
                        Background = Brushes.Transparent,
                        BorderThickness = new Thickness(0),
                        Padding = new Thickness(2)
                    };
                button.Click += delegate { Choose(chosen); };
                var border = new Border { Child = button, BorderThickness = new Thickness(1), Margin = new Thickness(1), Tag = option };
                _borders.Add(border);
                _panel.Children.Add(border);
            }
            // New Borders start unframed, so a selection made before Options arrived is shown
            // here.
            MarkSelection();
        }

        private void MarkSelection()
        {
            var name = SelectedOptionName;
            foreach (var border in _borders)
            {
                // Every non-matching Border gets a transparent brush but keeps its 1-pixel
                // thickness, so the row does not shift when the mark moves.
                border.BorderBrush = ((Option)border.Tag).OptionName == name ? Brushes.SteelBlue : Brushes.Transparent;
            }
        }

        private void Choose(Option option)
        {
            // Set before the event so handlers read the new value. Clicking the already selected
            // Option does not repaint, but OptionSelected is still raised.
            SelectedOption = option;
            var handler = OptionSelected;
            if (handler != null)
            {
                handler(this, new OptionSelectedEventArgs(option));
            }
        }
    }
}
