/*
 * Presents a LibraryEntry to the UI as a one-line files summary and a cover image, and raises
 * PropertyChanged for both whenever the entry's Files, Size or Type change. The cover image is
 * chosen in this order: a file flagged Cover, then the first mini thumbnail from the thumbnail
 * service, then the library placeholder. Thumbnail information is requested lazily, from inside
 * the CoverImage getter. Two flags keep the request to one in flight and stop any new request once
 * a result has arrived. The callback raises CoverImage again so that bindings re-read it with the
 * new data.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Selberex.Models;
using Selberex.Thumbnails;
using Selberex.Util;
using Ninject;

namespace Selberex.Library
{
    /// <summary>
    /// 	Wraps the LibraryEntry in a ViewModel that has convenient properties for the UI
    /// </summary>
    public class EntryViewLibraryEntryWrapper : INotifyPropertyChanged
    {
        /// <summary>
        /// Used only to resolve IThumbnailService when a thumbnail request is made.
        /// </summary>
        private readonly IKernel _kernel;
        private readonly PropertyObserver<LibraryEntry> _observer;
        /// <summary>
        /// Set once the thumbnail callback has run, even with a null result, so the getter never
        /// asks again.
        /// </summary>
        private bool _loadedVideoThumbnail;
        /// <summary>
        /// True between sending the thumbnail request and receiving its callback, so repeated
        /// getter calls don't send duplicates.
        /// </summary>
        private bool _loadingVideoThumbnail;
        private ThumbnailInfo _thumbnailInfo;

        public EntryViewLibraryEntryWrapper(LibraryEntry entry, IKernel kernel)
        {
            _kernel = kernel;
            Entry = entry;

            // Each of the three watched properties routes to the same handler, so a change in any
            // of them refreshes both derived properties.
            _observer = new PropertyObserver<LibraryEntry>(entry);
            _observer.RegisterHandler(n => n.Files, EntryChanged);
            _observer.RegisterHandler(n => n.Size, EntryChanged);
            _observer.RegisterHandler(n => n.Type, EntryChanged);
        }

        public LibraryEntry Entry { get; set; }

        /// <summary>
        /// While Files is null a loading text is returned. Otherwise the generator's text is joined
        /// to the formatted size with a comma. For example, generator text X and a size formatted
        /// as S give "X, S"; an empty generator result gives just S.
        /// </summary>
        public String FilesDescription
        {
            get
            {
                if (Entry.Files == null)
                {
                    return Resources.Strings.LibraryEntry_FilesDescription_Loading_Download_Information____;
                }

                var filesDescriptionHandler = new FilesDescriptionGenerator(Entry.Files);
                var fileDescription = filesDescriptionHandler.Generate();

                if (!String.IsNullOrEmpty(fileDescription))
                {
                    fileDescription += ", ";
                }

                fileDescription += Size.FormatSize(Entry.Size);

                return fileDescription;
            }
        }

        public ImageSource CoverImage
        {
            get
            {
                // If there is a file with the property 'Cover', this will be used as the teaser image
                if (Entry.Files != null)
                {
                    // Takes the first file whose Properties include Cover; later Cover files are
                    // ignored.
                    var file = Entry.Files.FirstOrDefault(x => x.Properties.Contains(Property.Cover));
                    if (file != null)
                    {
                        try
                        {
                            var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                            bitmapImage.BeginInit();
                            // OnLoad decodes the whole image during EndInit, so the file is not
                            // kept open afterwards. Any failure here, from the Uri or from
                            // decoding, lands in the empty catch and falls through to the
                            // thumbnail path.
                            bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                            bitmapImage.UriSource = new Uri(file.Filename);
                            bitmapImage.EndInit();
                            return bitmapImage;
                        }
                        catch
                        {
                        }
                    }
                }

                // Video 
                if (!_loadedVideoThumbnail && Entry.DownloadSource == "download_source_index_filegroup")
                {
                    // Only entries whose DownloadSource equals this exact string request
                    // thumbnails, keyed by DownloadSourceId. Until the callback fills
                    // _thumbnailInfo, this getter returns the placeholder.
                    LoadThumbnailInformation();
                }

                // Use the mini thumbnail from the sprite sheet
                if (_thumbnailInfo != null)
                {
                    // Always uses the first mini image (index 0) of the thumbnail info.
                    return new System.Windows.Media.Imaging.BitmapImage(_thumbnailInfo[ThumbnailInfo.Size.Mini, 0]);
                }


                // Use the default Site image
                return ImageUtil.LibraryPlaceholder();
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///   If an underlying model value for this wrapper changed, invalidate all properties in this wrapper.
        /// </summary>
        /// <param name = "obj">The model.</param>
        private void EntryChanged(LibraryEntry obj)
        {
            // Both properties are raised whichever of the three watched properties changed.
            OnPropertyChanged("FilesDescription");
            OnPropertyChanged("CoverImage");
        }

        /// <summary>
        ///   Checks if a this library entry has some preview images and stores them in the appropriate structure
        /// </summary>
        private void LoadThumbnailInformation()
        {
            if (_loadingVideoThumbnail)
            {
                return;
            }

            _loadingVideoThumbnail = true;
            _kernel.Get<IThumbnailService>().GetThumbnailInfo(Entry.DownloadSourceId, ThumbnailLoadingCallback);
        }

        private void ThumbnailLoadingCallback(ThumbnailInfo info)
        {
            // Stored before CoverImage is raised so that the re-read sees it. A null info leaves
            // the placeholder in place, and no retry follows.
            _thumbnailInfo = info;
            OnPropertyChanged("CoverImage");

            _loadedVideoThumbnail = true;
            _loadingVideoThumbnail = false;
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local keeps a handler removed between the null check and
            // the call from causing a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

}
