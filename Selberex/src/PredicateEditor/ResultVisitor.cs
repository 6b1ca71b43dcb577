/*
 * Reads the value the user entered in one predicate row of the editor, picking the control by the
 * predicate's kind through the visitor. Each Visit finds a named control inside the row and sets
 * HasResult, and Result when there is a value.
 */
using System;
using System.Windows.Controls;
using Selberex.Util;

namespace Selberex.PredicateEditor
{
    class ResultVisitor : IPredicateVisitor
    {
        public ResultVisitor(Grid predicateRow)
        {
            this.PredicateRow = predicateRow;
        }

        private Grid PredicateRow { get; set; }
        public bool HasResult { get; private set; }
        public string Result { get; private set; }

        public void Visit(OptionPredicate optionPredicate)
        {
            // With nothing selected, HasResult is false and Result keeps whatever it held before.
            var combobox = UI.FindChild<ComboBox>(this.PredicateRow, "OptionComboBoxName");
            this.HasResult = combobox.SelectedItem != null;
            if (this.HasResult)
            {
                this.Result = ((Selberex.Search.ChooseOption)combobox.SelectedItem).Option;
            }
        }

        public void Visit(DatePredicate datePredicate)
        {
            var datePicker = UI.FindChild<DatePicker>(this.PredicateRow, "DatePickerName");
            this.HasResult = datePicker.SelectedDate != null;
            if (this.HasResult)
            {
                // A chosen date is stored as an ISO 8601 date string made by Time.ISO8601Date.
                this.Result = Time.ISO8601Date(datePicker.SelectedDate.Value);
            }
        }

        public void Visit(TextPredicate textPredicate)
        {
            var textBox = UI.FindChild<TextBox>(this.PredicateRow, "TextBoxName");
            // Result always takes the text, even when it is empty or null and HasResult is
            // therefore false.
            this.HasResult = !String.IsNullOrEmpty(textBox.Text);
            this.Result = textBox.Text;
        }
    }
}
