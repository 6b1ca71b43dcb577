using System;

namespace Selberex.PredicateEditor
{
	/// <summary>
	/// A filter condition edited as a date; DefaultDate is what it holds before editing.
	/// </summary>
	public class DatePredicate : Predicate
	{
		public DateTime DefaultDate { get; set; }

		public override void Accept(IPredicateVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
