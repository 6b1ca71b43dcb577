/*
 * Maps a lowercase type word to a MediaType by exact, case-sensitive comparison.
 */
namespace Selberex.Models
{
    public class MediaTypeHelper
    {
        public static MediaType TypeFromString(string s)
        {
            if (s == "video") return MediaType.Video;
            if (s == "audio") return MediaType.Audio;
            if (s == "image") return MediaType.Image;
            // Null, "Video" or any unknown text falls through to Other.
            return MediaType.Other;
        }
    }
}
