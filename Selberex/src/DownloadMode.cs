/*
 * A download-mode choice that pairs a display name with the integer sent to the daemon; two
 * instances are equal when both the value and the name match.
 */
namespace Selberex
{
    internal class DownloadMode
    {
        private string _name;

        public DownloadMode(string name, int daemonValue)
        {
            Name = name;
            DaemonValue = daemonValue;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int DaemonValue { get; set; }

        public bool Equals(DownloadMode other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Both the integer and the name must match, so two modes sharing a daemon value but
            // with different names are unequal.
            return other.DaemonValue == DaemonValue && Equals(other._name, _name);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact type, so an instance of a subclass never equals a DownloadMode.
            if (obj.GetType() != typeof (DownloadMode)) return false;
            return Equals((DownloadMode) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 before the XOR mixes both fields. Unchecked lets the product
                // wrap on overflow instead of throwing.
                return (DaemonValue*397) ^ _name.GetHashCode();
            }
        }

        public static bool operator ==(DownloadMode left, DownloadMode right)
        {
            // The static object.Equals gives true for two nulls and false for one null. Otherwise
            // it calls the virtual Equals above.
            return Equals(left, right);
        }

        public static bool operator !=(DownloadMode left, DownloadMode right)
        {
            return !Equals(left, right);
        }
    }
}
