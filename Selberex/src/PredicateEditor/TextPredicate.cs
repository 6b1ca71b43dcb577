/*
 * Predicate for free text, with an optional default value.
 */
namespace Selberex.PredicateEditor
{
	public class TextPredicate : Predicate
	{
		public string DefaultText { get; set; }

		public override void Accept(IPredicateVisitor visitor)
		{
			// Double dispatch selects the visitor's TextPredicate overload.
			visitor.Visit(this);
		}
	}
}
