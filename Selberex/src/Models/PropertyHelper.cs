/*
 * Maps server property strings to Property values by exact, case-sensitive match. Any other
 * string, null included, yields Property.None.
 */
namespace Selberex.Models
{
	public class PropertyHelper
	{
		public static Property PropertyFromString(string s)
		{
			if(s == "main_movie")
				return Property.MainMovie;
			if(s == "sample_movie")
				return Property.SampleMovie;
			if(s == "cover")
				return Property.Cover;
			if(s == "nfo")
				return Property.NFO;
			if(s == "playlist")
				return Property.Playlist;

			return Property.None;
		}
	}
}
