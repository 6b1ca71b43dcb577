/*
 * Shows a finished download's description with rating and language pickers and a reveal button.
 * The user's picks are passed on as RatingSelected and LanguageSelected events, each carrying the
 * Download taken from the picker's DataContext. ShowRatings makes the pickers visible and fetches
 * the stored rating and language for a file group through two queued protocol requests. A later
 * call cancels the earlier requests, and responses for an outdated group are ignored.
 */
using Selberex.Models;
using Selberex.Rating;
using Selberex.Protocol;
using Ninject;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
namespace Selberex.Views
{
    using Download = Selberex.Models.Download;

    public partial class DownloadFinishedView : UserControl , IDownloadViewText
    {
        /// <summary>
        /// Changing TextColor recolours only the description label; the default is black.
        /// </summary>
        public static readonly DependencyProperty TextColorProperty = DependencyProperty.Register("TextColor", typeof(Brush), typeof(DownloadFinishedView), new PropertyMetadata(Brushes.Black, (o, args) =>
        {
            var self = (DownloadFinishedView)o;
            self.DescriptionLabel.Foreground = (Brush) args.NewValue;
        }));

        /// <summary>
        /// Connections opened by the latest LoadRatings call, kept so that the next call can cancel
        /// them.
        /// </summary>
        private readonly IList<ProtocolConnection> _connections = new List<ProtocolConnection>();
        private readonly IKernel _kernel;
        /// <summary>
        /// File group whose ratings were last requested; response callbacks compare against it to
        /// drop stale results.
        /// </summary>
        private long _filegroupId;

        public DownloadFinishedView(IKernel kernel)
        {
            _kernel = kernel;
            InitializeComponent();
            ratingControl.Options = Util.DefaultOptions.DefaultRatingOptions;
            ratingControl.SelectedOption = Util.DefaultOptions.DefaultRatingOption;
            languageControl.Options = Util.DefaultOptions.DefaultLanguageOptions;
            languageControl.SelectedOption = Util.DefaultOptions.DefaultLanguageOption;
            // The sender's DataContext must be a Download, or the cast throws; the chosen option
            // name is turned into a Rating value by DefaultOptions.
            ratingControl.OptionSelected += (sender, args) =>
                OnRatingSelected(new RatingSelectedHandlerArgs((Download)((FrameworkElement)sender).DataContext, Selberex.Util.DefaultOptions.RatingFromString(args.SelectedOption.OptionName)));
            languageControl.OptionSelected += (sender, args) =>
                OnLanguageSelected(new LanguageRatingSelectedHandlerArgs((Download)((FrameworkElement)sender).DataContext, Selberex.Util.DefaultOptions.LanguageFromString(args.SelectedOption.OptionName)));
        }

        public object DescriptionText
        {
            get { return DescriptionLabel.Content; }
            set { DescriptionLabel.Content = value; }
        }

        public event RatingSelectedHandler RatingSelected;

        public void OnRatingSelected(RatingSelectedHandlerArgs args)
        {
            var handler = RatingSelected;
            if (handler != null) handler(this, args);
        }
        public event LanguageRatingSelectedHandler LanguageSelected;

        public void OnLanguageSelected(LanguageRatingSelectedHandlerArgs args)
        {
            var handler = LanguageSelected;
            if (handler != null) handler(this, args);
        }

        /// <summary>
        /// Backing delegate for RevealButtonClick; the custom accessors let the button's click be
        /// raised again with its original sender and arguments.
        /// </summary>
        private event RoutedEventHandler _revealButtonClick;
        public event RoutedEventHandler RevealButtonClick
        {
            add { _revealButtonClick += value; }
            remove { _revealButtonClick -= value; }
        }

        private void OnRevealButtonClick(object sender, RoutedEventArgs e)
        {
            var handler = _revealButtonClick;
            if (handler != null) handler(sender, e);
        }

        private void RevealButton_Click(object sender, RoutedEventArgs e)
        {
            OnRevealButtonClick(sender, e);
        }

        public void HideRatings()
        {
            // Collapsing removes the pickers from layout, but any pending rating requests are not
            // cancelled here.
            ratingControl.Visibility = Visibility.Collapsed;
            languageControl.Visibility = Visibility.Collapsed;
        }

        public void ShowRatings(long filegroupId)
        {
            ratingControl.Visibility = Visibility.Visible;
            languageControl.Visibility = Visibility.Visible;
            LoadRatings(filegroupId);
        }

        private void LoadRatings(long filegroupId)
        {
            // This is set before the requests are queued, so responses for any earlier group,
            // whose callbacks captured the old id, see a mismatch and do nothing.
            _filegroupId = filegroupId;
            // Cancelling and clearing the earlier connections leaves only this call's two
            // connections tracked.
            foreach (var connection in _connections)
                connection.Cancel();
            _connections.Clear();
            {
                // Each lookup gets its own connection resolved from the kernel and is queued at
                // normal priority, with the file group id as its only parameter.
                var connection = _kernel.Get<ProtocolConnection>();
                _connections.Add(connection);
                connection.QueueRequest(new ProtocolRequest("rating", "get_rating",
                    new Dictionary<string, object>
                    {
                        { "filegroup_id", filegroupId }
                    }, ProtocolRequest.RequestPriority.PriorityNormal), response =>
                    {
                        // Example: ShowRatings(5) followed by ShowRatings(7) leaves _filegroupId
                        // at 7, so a late response for group 5 returns here without touching the
                        // picker; the language callback checks the same way.
                        if (_filegroupId != filegroupId)
                            return;
                        // The rating string in the response is parsed by RatingService and mapped
                        // back to a picker option name, which selects that option.
                        ratingControl.SelectedOptionName = (string)Selberex.Util.DefaultOptions.RatingToString(RatingService.StringToRating(response.Parameter["rating"]));
                    }, null, 300000);
            }
            {
                var connection = _kernel.Get<ProtocolConnection>();
                _connections.Add(connection);
                connection.QueueRequest(new ProtocolRequest("rating", "get_language_rating",
                    new Dictionary<string, object>
                    {
                        { "filegroup_id", filegroupId }
                    }, ProtocolRequest.RequestPriority.PriorityNormal), response =>
                    {
                        if (_filegroupId != filegroupId)
                            return;
                        // Same conversion as for the rating, using the language parsers instead.
                        languageControl.SelectedOptionName = (string)Selberex.Util.DefaultOptions.LanguageToString(RatingService.StringToLanguage(response.Parameter["language"]));
                    }, null, 300000);
            }
        }
    }


    /// <summary>
    /// Event data pairing the Download whose picker was used with the chosen value; the language
    /// arguments below have the same shape.
    /// </summary>
    public class RatingSelectedHandlerArgs : EventArgs
    {
        public RatingSelectedHandlerArgs(Download download, Selberex.Rating.Rating rating)
        {
            Download = download;
            Rating = rating;
        }

        public Download Download { get; set; }
        public Selberex.Rating.Rating Rating { get; set; }
    }
    public class LanguageRatingSelectedHandlerArgs : EventArgs
    {
        public LanguageRatingSelectedHandlerArgs(Download download, Language language)
        {
            Download = download;
            Language = language;
        }

        public Download Download { get; set; }
        public Language Language { get; set; }
    }
}
