/*
 * Serves as the base for editor predicates that visitors dispatch on through Accept. Each
 * predicate carries a name, a display name and a flag set of the comparison operators it supports,
 * and a helper maps one operator to its localized label. Equality and hashing rest on Name alone,
 * and Equals(object) also requires the exact same runtime type.
 */
using System;
namespace Selberex.PredicateEditor

{
    public abstract class Predicate : IPredicate
    {
        public abstract void Accept(IPredicateVisitor visitor);

        public string Name { get; set; }
        public string LocalizedName { get; set; }
        // equality operations
        public Eq EqualityOperations { get; set; }

        /// <summary>
        /// Each member is a distinct bit, so EqualityOperations can hold combinations; for example,
        /// Is | Contains = 1 | 8 = 9.
        /// </summary>
        [Flags]
        public enum Eq {
            Is    = 1 << 0,
            Less  = 1 << 1,
            Greater = 1 << 2,
            Contains = 1 << 3,
            Begins = 1 << 4,
            Ends = 1 << 5,
            Before = 1 << 6,
            After = 1 << 7,
        }

        /// <summary>
        /// This expects a single flag: a combined value such as 9, or 0, matches no case and falls
        /// to the default "is" label.
        /// </summary>
        public static string LocalizedNameForEqualityOperation(Eq eq) {
            switch (eq) {
                case Eq.After:
                    return Resources.Strings.Predicate_LocalizedNameForEqualityOperation_after;
                case Eq.Before:
                    return Resources.Strings.Predicate_LocalizedNameForEqualityOperation_before;
                case Eq.Begins:
                    return Resources.Strings.Predicate_LocalizedNameForEqualityOperation_begins_with;
                case Eq.Contains:
                    return Resources.Strings.Predicate_LocalizedNameForEqualityOperation_contains;
                case Eq.Ends:
                    return Resources.Strings.Predicate_LocalizedNameForEqualityOperation_ends_with;
                case Eq.Greater:
                    return Resources.Strings.Predicate_LocalizedNameForEqualityOperation_is_greater_than;
                case Eq.Less:
                    return Resources.Strings.Predicate_LocalizedNameForEqualityOperation_is_less_than;
                case Eq.Is:
                    return Resources.Strings.Predicate_LocalizedNameForEqualityOperation__is;
                default:
                    return Resources.Strings.Predicate_LocalizedNameForEqualityOperation__is;
            }
        }

        #region Comparison, Equals

        /// <summary>
        /// Only Name is compared, through static object.Equals, so two predicates whose names are
        /// both null are equal; no type check is made here.
        /// </summary>
        public bool Equals(Predicate other) {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other.Name, Name);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact runtime type match is required, so two different subclasses with the same
            // Name are unequal through this overload.
            if (obj.GetType() != GetType()) return false;
            return Equals((Predicate)obj);
        }

        public override int GetHashCode() {
            // The hash comes from Name alone to match equality, so Name must not change while the
            // predicate is in a hash-based collection.
            return Name.GetHashCode();
        }

        /// <summary>
        /// This goes through static object.Equals, which handles null operands and then calls the
        /// virtual Equals(object); using == here would call this operator again.
        /// </summary>
        public static bool operator ==(Predicate left, Predicate right) {
            return Equals(left, right);
        }

        public static bool operator !=(Predicate left, Predicate right) {
            return !Equals(left, right);
        }

        #endregion
    }
}
