/*
 * Media kinds: video, audio, image, with Other for everything else.
 */
namespace Selberex.Models
{
    public enum MediaType
    {
        Video,
        Audio,
        Image,
        Other,
    }
}
