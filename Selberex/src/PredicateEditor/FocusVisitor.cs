/*
 * Moves keyboard focus to the input control that matches a predicate type. Each Visit finds the
 * named child under Element and focuses it.
 */
using System.Windows;
using Selberex.Util;

namespace Selberex.PredicateEditor
{
	internal class FocusVisitor : IPredicateVisitor
	{
		public FocusVisitor(UIElement element)
		{
			Element = element;
		}

		protected UIElement Element { get; set; }

		/// <summary>
		/// Only the overload chosen matters; the predicate argument itself is not read.
		/// </summary>
		public void Visit(OptionPredicate optionPredicate)
		{
			UI.FindChild<UIElement>(Element, "OptionComboBoxName").Focus();
		}

		public void Visit(DatePredicate datePredicate)
		{
			UI.FindChild<UIElement>(Element, "DatePickerName").Focus();
		}

		public void Visit(TextPredicate textPredicate)
		{
			UI.FindChild<UIElement>(Element, "TextBoxName").Focus();
		}
	}
}
