/*
 * Predicate node that dispatches itself to a visitor.
 */
namespace Selberex.PredicateEditor
{
    public interface IPredicate
    {
        void Accept(IPredicateVisitor visitor);
    }
}
