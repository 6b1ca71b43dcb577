using System.Windows.Media.Imaging;

namespace Selberex.Util
{
    /// <summary>
    /// Receives a loaded image with the id it was queued under; the image is null when it could
    /// not be decoded.
    /// </summary>
    public delegate void LoadedImageDelegate(string id, BitmapImage image);
}
