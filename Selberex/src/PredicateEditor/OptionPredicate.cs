/*
 * A predicate whose value is picked from Options; Accept hands itself to the visitor's matching
 * Visit overload.
 */
using System.Collections.Generic;
using Selberex.Search;

namespace Selberex.PredicateEditor
{
    public class OptionPredicate : Predicate
    {
        public IList<ChooseOption> Options { get; set; }
        public string DisplayNameProperty { get; set; }

        public ChooseOption DefaultOption
        {
            get
            {
                // Options must hold at least one entry.
                return Options[0];
            }
        }

        public override void Accept(IPredicateVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
