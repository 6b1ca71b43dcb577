using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Selberex.PredicateEditor
{
    /// <summary>
    /// Builds the value editor for the visited predicate kind. The control itself is the View and
    /// carries the name FocusVisitor and ResultVisitor look it up by. It starts with the restored
    /// result, else with the predicate's default, and every edit calls the change callback.
    /// </summary>
    class ViewVisitor : IPredicateVisitor
    {
        private readonly Action _changed;
        private readonly Thickness _margin;
        private readonly PredicateEditorResultEntry _result;

        public ViewVisitor(Action changed, Thickness margin, PredicateEditorResultEntry result)
        {
            _changed = changed;
            _margin = margin;
            _result = result;
        }

        public UIElement View { get; private set; }

        public void Visit(OptionPredicate optionPredicate)
        {
            var selected = _result == null ? null : optionPredicate.Options.FirstOrDefault(o => o.Option == _result.Result);
            var comboBox = new ComboBox
                               {
                                   ItemsSource = optionPredicate.Options,
                                   DisplayMemberPath = optionPredicate.DisplayNameProperty,
                                   SelectedItem = selected ?? optionPredicate.DefaultOption,
                                   Name = "OptionComboBoxName",
                                   Margin = _margin,
                                   MinWidth = 150,
                               };
            comboBox.SelectionChanged += delegate { _changed(); };
            View = comboBox;
        }

        public void Visit(DatePredicate datePredicate)
        {
            // The result is in the format Time.ISO8601Date writes: local time with a literal Z,
            // so the Z is quoted and not read as UTC.
            DateTime date;
            if (_result == null || !DateTime.TryParseExact(_result.Result, @"yyyy-MM-ddTHH:mm:ss'Z'", CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
            {
                date = datePredicate.DefaultDate;
            }
            var datePicker = new DatePicker
                                 {
                                     SelectedDate = date,
                                     Name = "DatePickerName",
                                     Margin = _margin,
                                     MinWidth = 150,
                                 };
            datePicker.SelectedDateChanged += delegate { _changed(); };
            View = datePicker;
        }

        public void Visit(TextPredicate textPredicate)
        {
            var textBox = new TextBox
                              {
                                  Text = _result == null ? textPredicate.DefaultText : _result.Result,
                                  Name = "TextBoxName",
                                  Margin = _margin,
                                  MinWidth = 150,
                              };
            textBox.TextChanged += delegate { _changed(); };
            View = textBox;
        }
    }
}
