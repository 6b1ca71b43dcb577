using Selberex.Models;

namespace Selberex.Thumbnails
{
    /// <summary>
    /// Receives the looked-up thumbnail details, or null when the lookup failed.
    /// </summary>
    public delegate void ThumbnailInfoCallback(ThumbnailInfo info);

    public interface IThumbnailService
    {
        void GetThumbnailInfo(string filegroupId, ThumbnailInfoCallback callback);
    }
}
