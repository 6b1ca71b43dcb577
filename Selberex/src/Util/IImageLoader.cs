using System;

namespace Selberex.Util
{
    /// <summary>
    /// Loads images in the background and hands each one to its callback on the UI thread.
    /// </summary>
    public interface IImageLoader
    {
        void Queue(Uri url, string id, int height, LoadedImageDelegate loadedImage);
    }
}
