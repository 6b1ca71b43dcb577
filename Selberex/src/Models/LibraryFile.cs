/*
 * Builds a library entry from a dynamic response object and gives it value equality keyed only on
 * the filename. FromResponse reads the filename and passes the type string through
 * MediaTypeHelper. It maps each element's property string through PropertyHelper. Type and
 * properties play no part in Equals, GetHashCode or the operators.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace Selberex.Models {
	public class LibraryFile
	{
		public string Filename { get; set; }
		public MediaType Type { get; set; }

		public IList<Property> Properties { get; set; }

		public static LibraryFile FromResponse(dynamic result) {
			var file = new LibraryFile() {
				Filename = result["filename"],
				Type = MediaTypeHelper.TypeFromString((string) result["type"])
			};
			List<Property> properties = new List<Property>();
			foreach (var item in result["properties"]) {
				properties.Add(PropertyHelper.PropertyFromString((string) item["property"]));
			}
			file.Properties = properties;
			return file;
		}


		public bool Equals(LibraryFile other)
		{
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			return Equals(other.Filename, Filename);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// The exact type check means an instance of a derived class never equals a
			// LibraryFile.
			if (obj.GetType() != typeof (LibraryFile)) return false;
			return Equals((LibraryFile) obj);
		}

		public override int GetHashCode()
		{
			return Filename.GetHashCode();
		}

		public static bool operator ==(LibraryFile left, LibraryFile right)
		{
			// The static object.Equals returns true for two nulls and false for one null, and
			// otherwise calls the override.
			return Equals(left, right);
		}

		public static bool operator !=(LibraryFile left, LibraryFile right)
		{
			return !Equals(left, right);
		}
	}
}
