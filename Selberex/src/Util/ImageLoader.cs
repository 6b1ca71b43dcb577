/*
 * Loads images from URLs one request at a time, off the UI thread. Queue records the URL, id,
 * target height, callback and the current application dispatcher, and it adds that record to a
 * blocking collection. The constructor starts one background thread that takes records in order
 * and starts an asynchronous web request for each. The response callback buffers the body and
 * decodes it at the requested height. A decoded image, or null when decoding fails, goes to the
 * callback through the captured dispatcher.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;

using log4net;

namespace Selberex.Util
{
    public class ImageLoader : IImageLoader
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (ImageLoader));

        #region AsyncObjectState

        private class AsyncObjectState
        {
            public AsyncObjectState(WebRequest request, ImageLoaderThreadEntry entry)
            {
                Request = request;
                Entry = entry;
            }

            public WebRequest Request { get; private set; }
            public ImageLoaderThreadEntry Entry { get; private set; }
        }

        #endregion

        /// <summary>
        /// Shared by Queue callers and the loader thread, and it blocks the thread while it is
        /// empty.
        /// </summary>
        private readonly BlockingCollection<ImageLoaderThreadEntry> _entries = new BlockingCollection<ImageLoaderThreadEntry>();

        public ImageLoader()
        {
            Run();
        }

        public void Queue(Uri url, string id, int height, LoadedImageDelegate loadedImage)
        {
            // Application.Current.Dispatcher is captured at queue time, so results are delivered
            // on the application's UI dispatcher, not the calling thread.
            _entries.Add(new ImageLoaderThreadEntry(url, id, height, loadedImage, Application.Current.Dispatcher));
        }

        private void Run()
        {
            // As a background thread it does not keep the process alive, so the endless loop needs
            // no shutdown path.
            var thread = new Thread(MainLoop) {Name = "ImageLoader", IsBackground = true};
            thread.Start();
        }

        private void MainLoop()
        {
            while (true)
            {
                var entry = _entries.Take();

                var request = WebRequest.Create(entry.Url);
                // CacheIfAvailable lets a cached copy answer repeated URLs without another network
                // round trip.
                request.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.CacheIfAvailable);
                // Requests are only started here, so several can be in flight while the loop takes
                // the next entry.
                request.BeginGetResponse(ResponseCallback, new AsyncObjectState(request, entry));
            }
        }

        private static void LoadImage(Stream stream, ImageLoaderThreadEntry entry)
        {
            BitmapImage image = null;

            try
            {
                image = new BitmapImage();
                image.BeginInit();

                image.StreamSource = stream;
        
                // Only the height is set, so WPF scales the width to keep the aspect ratio.
                image.DecodePixelHeight = entry.Height;
                // OnLoad decodes the whole stream during EndInit, so the image no longer needs the
                // stream once this returns.
                image.CacheOption = BitmapCacheOption.OnLoad;

                image.EndInit();
            }
            // Unknown formats throw NotSupportedException, malformed bytes a FormatException.
            catch (Exception ex) when (ex is NotSupportedException || ex is FormatException)
            {
                Logger.Warn("Couldn't decode image.", ex);
                image = null;
            }

            if (image == null)
            {
                // Decode failures still reach the callback, with a null image.
                entry.Dispatcher.Invoke(new Action(() => entry.LoadedImage(entry.Id, null)));
                return;
            }

            // Freezing makes the image usable from the dispatcher thread, although it was created
            // on a worker thread.
            image.Freeze();

            // Invoke is synchronous, so this callback thread waits until the UI callback has run.
            entry.Dispatcher.Invoke(new Action(() => entry.LoadedImage(entry.Id, image)));
        }

        private void ResponseCallback(IAsyncResult asyncResult)
        {
            var state = (AsyncObjectState) asyncResult.AsyncState;

            try
            {
                using (var response = (HttpWebResponse) state.Request.EndGetResponse(asyncResult))
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        Logger.Error("StatusCode is not OK.");
                        return;
                    }

                    // The body is copied into memory and rewound to position 0 so the decoder
                    // reads it from the start after the response is disposed.
                    var stream = new MemoryStream();
                    response.GetResponseStream().CopyTo(stream);
                    stream.Seek(0, SeekOrigin.Begin);

                    LoadImage(stream, state.Entry);
                }
            }
            catch (IOException ex) { Logger.Error("Couldn't load image", ex); }
            catch (WebException ex) { Logger.Error("Couldn't load image", ex); }
        }
    }

    public class ImageLoaderThreadEntry
    {
        public ImageLoaderThreadEntry(Uri url, string id, int height, LoadedImageDelegate loadedImage, System.Windows.Threading.Dispatcher dispatcher)
        {
            Url = url;
            Id = id;
            Height = height;
            LoadedImage = loadedImage;
            Dispatcher = dispatcher;
        }

        public Uri Url { get; set; }
        public string Id { get; set; }
        public int Height { get; set; }
        public LoadedImageDelegate LoadedImage { get; set; }
        public System.Windows.Threading.Dispatcher Dispatcher { get; set; }
    }
}
