/*
 * File roles: main movie, sample, cover, NFO, playlist, or None.
 */
namespace Selberex.Models
{
    public enum Property
    {
        MainMovie,
        SampleMovie,
        Cover,
        NFO,
        Playlist,
        None
    }
}
