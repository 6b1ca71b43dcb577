/*
 * Visitor with one overload per predicate kind: option, date and text.
 */
namespace Selberex.PredicateEditor
{
    public interface IPredicateVisitor
    {
        void Visit(OptionPredicate optionPredicate);
        void Visit(DatePredicate datePredicate);
        void Visit(TextPredicate textPredicate);
    }
}
