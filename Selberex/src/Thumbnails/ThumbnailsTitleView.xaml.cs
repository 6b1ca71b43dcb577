/*
 * Shows a filegroup's title area with two small thumbnails, or a single icon button when the view
 * is too short for pictures. Setting Filegroup resets both images to the placeholder and asks the
 * thumbnail service for that group's info. The info callback stores the result, and QueueFetch
 * hands the image loads to the image loader. The loader's callbacks assign an image only while its
 * id still matches the current filegroup. The _queuedFetch flag stops repeated resizes from
 * queuing the same loads again, and it is cleared whenever the filegroup or info changes. One
 * button opens a popup listing the original-size thumbnails, and another opens a modal video
 * preview.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Selberex.Models;
using Selberex.Thumbnails;
using Selberex.Util;
using log4net;
using Ninject;
using Selberex.VideoPreview;

namespace Selberex.Thumbnails {
    /// <summary>
    /// Interaction logic for ThumbnailsTitleView.xaml
    /// </summary>
    public partial class ThumbnailsTitleView {
        private static ILog _logger = LogManager.GetLogger(typeof(ThumbnailsTitleView));

        #region Properties

        /// <summary>
        /// Height passed to the image loader for each mini thumbnail.
        /// </summary>
        public const int DefaultImageHeight = 100;
        /// <summary>
        /// Placeholder image taken from the XAML, restored on every filegroup change.
        /// </summary>
        private readonly System.Windows.Media.ImageSource _originalSource;
        private ThumbnailInfo _info;
        private bool _queuedFetch;

        #endregion

        #region Constructor and Events

        public ThumbnailsTitleView() {
            // The view is its own DataContext, so the XAML binds to this class's properties.
            DataContext = this;
            SizeChanged += OnSizeChanged;

            InitializeComponent();
            // Must follow InitializeComponent, because image1 exists only after it.
            _originalSource = image1.Source;
            AdjustForHeight();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e) {
            AdjustForHeight();
            QueueFetch();
        }

        #endregion

        private bool IsBigEnoughForThumbnails {
            // Views 45 units tall or less show the icon instead of the two images.
            get { return ActualHeight > 45; }
        }

        private void AdjustForHeight() {
            imageButton1.Visibility = IsBigEnoughForThumbnails ? Visibility.Visible : Visibility.Collapsed;
            imageButton2.Visibility = IsBigEnoughForThumbnails ? Visibility.Visible : Visibility.Collapsed;
            iconButton.Visibility = IsBigEnoughForThumbnails ? Visibility.Collapsed : Visibility.Visible;
        }

        #region Filegroups

        /// <summary>
        /// The change callback runs on every new value, including null, so each change resets the
        /// view.
        /// </summary>
        public static readonly DependencyProperty FilegroupProperty =
           DependencyProperty.Register("Filegroup", typeof(Filegroup), typeof(ThumbnailsTitleView), new PropertyMetadata(null, FilegroupChangedCallback));

        public Filegroup Filegroup {
            get { return (Filegroup)GetValue(FilegroupProperty); }
            set { SetValue(FilegroupProperty, value); }
        }

        private static void FilegroupChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((ThumbnailsTitleView)d).FilegroupChanged((Filegroup)e.NewValue);
        }

        /// <summary>
        /// Resets both images to the placeholder and drops the old info before asking for info,
        /// so the old group's pictures disappear at once.
        /// </summary>
        private void FilegroupChanged(Filegroup filegroup) {
            image1.Source = _originalSource;
            image2.Source = _originalSource;
            _info = null;
            _queuedFetch = false;

            // A cleared property leaves the placeholders and asks for nothing.
            if (filegroup == null) {
                return;
            }

            App.Kernel.Get<IThumbnailService>().GetThumbnailInfo(filegroup.Id, FetchedThumbnailInfoCallback);
        }

        #endregion

        /// <summary>
        /// Stores the info of the current filegroup before the size check, so a later resize can
        /// still queue loads even if the view is too small right now.
        /// </summary>
        private void FetchedThumbnailInfoCallback(ThumbnailInfo info) {
            // Drops a late reply for a filegroup that has since been replaced or cleared.
            if (info != null && (Filegroup == null || info.FilegroupId != Filegroup.Id)) {
                return;
            }

            _info = info;
            _queuedFetch = false;

            if (info == null) {
                return;
            }

            if (!IsBigEnoughForThumbnails) {
                return;
            }

            QueueFetch();
        }

        /// <summary>
        /// Worked case: info arrives while the view is 40 tall, so nothing is queued; a resize to
        /// 60 calls this from OnSizeChanged and queues the loads once; later resizes return at the
        /// _queuedFetch check.
        /// </summary>
        private void QueueFetch() {
            if (_info == null) return;
            if (_queuedFetch) return;
            if (!IsBigEnoughForThumbnails) return;

            _queuedFetch = true;
            // When exactly one mini thumbnail exists, it goes into image2 and image1 keeps the
            // placeholder.
            if (_info.Count(ThumbnailInfo.Size.Mini) == 1) {
                App.Kernel.Get<IImageLoader>()
                    .Queue(_info[ThumbnailInfo.Size.Mini, 0], Filegroup.Id, DefaultImageHeight, LoadImage2);
                return;
            }

            // Otherwise the first two mini thumbnails go to image1 and image2.
            App.Kernel.Get<IImageLoader>().Queue(_info[ThumbnailInfo.Size.Mini, 0], Filegroup.Id, DefaultImageHeight, LoadImage1);
            App.Kernel.Get<IImageLoader>().Queue(_info[ThumbnailInfo.Size.Mini, 1], Filegroup.Id, DefaultImageHeight, LoadImage2);
        }

        private void LoadImage(string id, System.Windows.Media.Imaging.BitmapImage image, System.Windows.Controls.Image imageView) {
            // Drops images that arrive after the filegroup was changed or cleared.
            if (Filegroup == null || id != Filegroup.Id) {
                return;
            }
            imageView.Source = image;
        }

        private void LoadImage1(string id, System.Windows.Media.Imaging.BitmapImage image) {
            LoadImage(id, image, image1);
        }

        private void LoadImage2(string id, System.Windows.Media.Imaging.BitmapImage image) {
            LoadImage(id, image, image2);
        }

        #region Event Handlers

        private void OnButtonClick(object sender, RoutedEventArgs e) {
            if (_info == null) return;

            IList<Uri> uris = new List<Uri>();
            // Collects every original-size thumbnail URI in index order for the popup list.
            for (int i = 0; i < _info.Count(ThumbnailInfo.Size.Orig); i++) {
                uris.Add(_info[ThumbnailInfo.Size.Orig, i]);
            }

            ThumbnailsListBox.ItemsSource = uris;
            
            originalThumbnailsPopup.PopupAnimation = System.Windows.Controls.Primitives.PopupAnimation.Fade;
            originalThumbnailsPopup.StaysOpen = false;
            originalThumbnailsPopup.AllowsTransparency = true;
            originalThumbnailsPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            originalThumbnailsPopup.IsOpen = true;
        }

        private void ScrollViewerPreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e) {
            var scrollViewer = (System.Windows.Controls.ScrollViewer)sender;
            // Turns the vertical wheel into horizontal scrolling: a delta of 120 moves the offset
            // 120 to the left.
            scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - e.Delta);
            // Marking the event handled keeps an outer scroller from also scrolling vertically.
            e.Handled = true;
        }

        #endregion

        private void VideoPreviewButton_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // ShowDialog blocks until the preview closes; the main window as owner lets
            // CenterOwner place the preview over it.
            new VideoPreviewWindow(App.Kernel, Filegroup) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Application.Current.MainWindow}.ShowDialog();
        }
    }
}
