/*
 * Shows a filegroup's details in a sidebar and lets the user set its rating and language through
 * two option lists. The constructor sets both selections to defaults, wraps the filegroup for
 * display and then queues two protocol requests for the stored rating and language. Their replies
 * write the backing fields directly and raise change notifications, so server values reach the
 * view without being sent back. When the view sets either public property, the new choice goes to
 * the rating service. The NFO command opens the file's NFO page in a popup at the mouse pointer,
 * and the page can close that popup through a callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Selberex.Models;
using Selberex.NFO;
using Selberex.Panes;
using Selberex.Protocol;
using Selberex.Rating;
using Selberex.Resources;
using Selberex.Util;
using log4net;
using Ninject;
using RatingControl;

namespace Selberex.Sidebar {
    public class FilegroupDetailsSidebarViewModel : ViewModelBase {
        #region Properties

        public FilegroupDataGridItem Filegroup { get; set; }
        public string Title { get { return Strings.FilegroupDetailsSidebarViewModel_Title_Details; } }
        /// <summary>
        /// True only when the wrapped item carries an NFO file id; ShowNfoExecute does not check
        /// this itself.
        /// </summary>
        public bool NFOButtonEnabled { get { return (Filegroup.NfoFileId != null); } }
        public ICommand ShowNFOCommand { get; private set; }

        public IList<Option> RatingOptions {
            get {
                return DefaultOptions.DefaultRatingOptions;
            }
        }

        public IList<Option> LanguageOptions {
            get {
                    return DefaultOptions.DefaultLanguageOptions;
            }
        }

        private readonly IKernel _kernel;

        private Option _selectedLanguageOption;
        private Option _selectedRatingOption;

        public Option SelectedRatingOption {
            get {
                return _selectedRatingOption;
            }
            // Every set, including one to the same value, stores the option and sends it to the
            // rating service; no change notification is raised here.
            set {
                _selectedRatingOption = value;
                SendRatingOption(value);
            }
        }
        
        public Option SelectedLanguageOption {
            get {
                return _selectedLanguageOption;
            }
            set {
                _selectedLanguageOption = value;
                SendLanguageOption(value);
            }
        }

        #endregion Properties

        #region Constructor

        public FilegroupDetailsSidebarViewModel(Filegroup filegroup, IKernel kernel) {
            _kernel = kernel;
            // Defaults are set before LoadRatings, so the bound lists show a value until the
            // replies arrive.
            _selectedRatingOption = DefaultOptions.DefaultRatingOption;
            _selectedLanguageOption = DefaultOptions.DefaultLanguageOption;

            Filegroup = new FilegroupDataGridItem(filegroup);
            ShowNFOCommand = new RelayCommand(ShowNfoExecute);

            LoadRatings();
        }

        #endregion

        private void LoadRatings() {
            _kernel.Get<ProtocolConnection>().QueueRequest(new ProtocolRequest(
                "rating",
                "get_rating",
                new Dictionary<string, object>() {
                    {"filegroup_id", Filegroup.Filegroup.Id}
                },
                ProtocolRequest.RequestPriority.PriorityNormal),
                response => {
                    // The reply string becomes a rating, then that rating's option name, and the
                    // option is matched by name; First throws if no default option has that name.
                    // The field is written instead of the property so the server's own value is
                    // not sent back to it.
                    _selectedRatingOption = DefaultOptions.DefaultRatingOptions.First(x => x.OptionName == DefaultOptions.RatingToString(RatingService.StringToRating(response.Parameter["rating"])));
                    RaisePropertyChanged("SelectedRatingOption");
                },
                null,
                300000
            );

            _kernel.Get<ProtocolConnection>().QueueRequest(new ProtocolRequest(
                "rating",
                "get_language_rating",
                new Dictionary<string, object>() {
                    {"filegroup_id", Filegroup.Filegroup.Id}
                },
                ProtocolRequest.RequestPriority.PriorityNormal),
                response => {
                    // Same round trip as the rating reply: the language string is converted and
                    // matched to an option by name, and First throws when nothing matches.
                    _selectedLanguageOption =
                        DefaultOptions.DefaultLanguageOptions.First(
                            x => x.OptionName == DefaultOptions.LanguageToString(RatingService.StringToLanguage(response.Parameter["language"])));
                    RaisePropertyChanged("SelectedLanguageOption");
                },
                null,
                300000
            );
        }

        private void SendRatingOption(Option value) {
            // The id goes through Convert.ToInt64, so it must convert to a 64-bit integer; the
            // option name is mapped back to a rating value.
            _kernel.Get<IRatingService>().RateFilegroup(Convert.ToInt64(Filegroup.Filegroup.Id), DefaultOptions.RatingFromString(value.OptionName));
        }

        private void SendLanguageOption(Option value) {
            _kernel.Get<IRatingService>().LanguageFilegroup(Convert.ToInt64(Filegroup.Filegroup.Id), DefaultOptions.LanguageFromString(value.OptionName));
        }

        private void ShowNfoExecute() {
            var popup = new Popup();

            // The close callback captures this popup, so the NFO page can hide the popup that
            // holds it.
            var nfoPage = new NfoPage(new NfoPageViewModel(App.Kernel,
                Filegroup.NfoFileId,
                () => {
                    popup.IsOpen = false;
                })
            ) { Width = 640, Height = 480 };

            popup.Child = nfoPage;
            popup.AllowsTransparency = true;
            popup.Placement = PlacementMode.MousePoint;
            // With StaysOpen false, a click outside the popup closes it.
            popup.StaysOpen = false;
            popup.IsOpen = true;
        }

        private static ILog _logger = LogManager.GetLogger(typeof(FilegroupDetailsSidebarViewModel));
    }
}
