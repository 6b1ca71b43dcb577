/*
 * A speed-limit entry: either a named limit, optionally marked custom, or the special entry that
 * lets the user make a custom limit. Equality and hashing use Name, IsMakeCustom and Limit.
 */
namespace Selberex
{
    internal class SpeedLimit
    {
        public SpeedLimit(string name, int limit, bool isCustom = false)
        {
            Name = name;
            Limit = limit;
            IsCustom = isCustom;
        }

        /// <summary>
        /// Builds the make-custom entry. Limit stays 0 and IsCustom stays false.
        /// </summary>
        public SpeedLimit(string name, bool isMakeCustom)
        {
            Name = name;
            IsMakeCustom = isMakeCustom;
        }

        public string Name { get; set; }
        public bool IsMakeCustom { get; set; }
        public int Limit { get; set; }
        public bool IsCustom { get; set; }

        public bool Equals(SpeedLimit other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;

            // IsCustom is not compared, so a custom entry with the same name and limit as a preset
            // one counts as equal.
            return Equals(other.Name, Name) && other.IsMakeCustom.Equals(IsMakeCustom) && other.Limit == Limit;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof (SpeedLimit)) return false;

            return Equals((SpeedLimit) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Folds the same three fields that Equals compares, keeping equal entries' hashes
                // equal. Name must not be null.
                int result = Name.GetHashCode();
                result = (result*397) ^ IsMakeCustom.GetHashCode();
                result = (result*397) ^ Limit.GetHashCode();
                return result;
            }
        }

        public static bool operator ==(SpeedLimit left, SpeedLimit right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(SpeedLimit left, SpeedLimit right)
        {
            return !Equals(left, right);
        }
    }
}
