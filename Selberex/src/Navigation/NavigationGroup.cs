/*
 * Defines a closed set of five navigation groups, each pairing a localized heading from the string
 * resources with a sort position from 0 to 4. Callers can only use the static instances. Value
 * equality, hashing and the == and != operators all compare Name and SortOrder together, so two
 * groups match only when both fields agree.
 */
using Selberex.Resources;

namespace Selberex.Navigation
{
    public class NavigationGroup
    {
        public string Name { get; set; }
        public int SortOrder { get; set; }

        /// <summary>
        /// Private, so the five static instances below are the only groups that can be created.
        /// </summary>
        private NavigationGroup(string name, int sortOrder)
        {
            Name = name;
            SortOrder = sortOrder;
        }

        /// <summary>
        /// Static readonly initializers run once, when the type is first used, so each heading
        /// holds the localized string that was current at that moment.
        /// </summary>
        private static readonly NavigationGroup UsenetNavigationGroupInstance = new NavigationGroup(Strings.Navigation_StaticNavigationEntries_USENET, 0);
        public static NavigationGroup UsenetNavigationGroup
        {
            get { return UsenetNavigationGroupInstance; }
        }

        private static readonly NavigationGroup SmartSearchNavigationGroupInstance = new NavigationGroup(Strings.SmartSearchHandler_AddSmartSearchNavigation_Smart_Searches, 1);
        public static NavigationGroup SmartSearchNavigationGroup
        {
            get { return SmartSearchNavigationGroupInstance; }
        }

        private static readonly NavigationGroup PictureNavigationGroupInstance = new NavigationGroup(Strings.Navigation_StaticNavigationEntries_Pictures, 2);
        public static NavigationGroup PictureNavigationGroup
        {
            get { return PictureNavigationGroupInstance; }
        }

        private static readonly NavigationGroup ExtraNavigationGroupInstance = new NavigationGroup(Strings.Navigation_StaticNavigationEntries_Extras, 3);
        public static NavigationGroup ExtraNavigationGroup
        {
            get { return ExtraNavigationGroupInstance; }
        }

        private static readonly NavigationGroup CategoryNavigationGroupInstance =
            new NavigationGroup(Strings.Navigation_StaticNavigationEntries_CATEGORIES, 4);
        public static NavigationGroup CategoryNavigationGroup
        {
            get { return CategoryNavigationGroupInstance; }
        }

        /// <summary>
        /// Name and SortOrder both have public setters, so changing either one after construction
        /// also changes equality and the hash code.
        /// </summary>
        public bool Equals(NavigationGroup other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other.Name, Name) && other.SortOrder == SortOrder;
        }

        /// <summary>
        /// The exact runtime type check rejects any other type before the typed comparison runs.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof (NavigationGroup)) return false;
            return Equals((NavigationGroup) obj);
        }

        public override int GetHashCode()
        {
            // Multiplying by the prime 397 and XOR-ing in SortOrder mixes the two fields. A null
            // Name contributes 0, and unchecked lets the multiplication wrap on overflow instead
            // of throwing.
            unchecked
            {
                return ((Name != null ? Name.GetHashCode() : 0)*397) ^ SortOrder;
            }
        }

        /// <summary>
        /// The static object.Equals returns true for two nulls and false when only one is null;
        /// otherwise it calls the override above, so both operators accept null operands.
        /// </summary>
        public static bool operator ==(NavigationGroup left, NavigationGroup right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(NavigationGroup left, NavigationGroup right)
        {
            return !Equals(left, right);
        }
    }
}
