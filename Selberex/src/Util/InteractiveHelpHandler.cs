/*
 * Shows first-run hint popups under parts of the main window, based on saved preferences. Help
 * picks at most one of two launch hints: on the first launch a hint below the search box, and on
 * the third launch, if settings were never opened, a hint below the settings button. Separately,
 * until the library hint has been shown, it listens for finished downloads and points at the
 * library navigation entry. Each hint closes through its dismiss button or a related user action,
 * and the preview handlers close the popup, clear its field and unsubscribe themselves.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight.CommandWpf;
using InAppNotification;
using Selberex.Messages;
using Selberex.Navigation;
using Selberex.Preferences;
using Selberex.Resources;
using GalaSoft.MvvmLight.Messaging;

namespace Selberex.Util
{
    internal class InteractiveHelpHandler
    {
        /// <summary>
        /// Each popup field is null until its hint is shown, and the event handlers below set it
        /// back to null when they close it.
        /// </summary>
        private InAppNotificationPopup _libraryHelp;
        private InAppNotificationPopup _searchHelp;
        private InAppNotificationPopup _settingsHelp;

        public InteractiveHelpHandler(Grid mainGrid, ComboBox searchBox, Button settingsButton,
            ListView navigationView)
        {
            MainGrid = mainGrid;
            SearchBox = searchBox;
            SettingsButton = settingsButton;
            NavigationView = navigationView;
        }

        public Grid MainGrid { get; set; }
        public ComboBox SearchBox { get; set; }
        public Button SettingsButton { get; set; }
        public ListView NavigationView { get; set; }

        public void Help()
        {
            // The launch counts are compared with exact equality, so the search hint appears only
            // on launch 1 and the settings hint only on launch 3.
            if (Preferences.Preferences.Instance.LaunchCount == 1)
            {
                // Search
                _searchHelp = new InAppNotificationPopup();
                _searchHelp.Text = Strings.InteractiveHelpHandler_Help_SearchHelpText;
                _searchHelp.ButtonText = Strings.InteractiveHelpHandler_Help_Dismiss;
                _searchHelp.Background = (Brush) Application.Current.FindResource("HighlightLightBrush");
                _searchHelp.Command = new RelayCommand(() =>
                {
                    _searchHelp.Close();
                    SearchBox.Focus();
                });
                // The anchor is the bottom centre of the search box, translated into MainGrid
                // coordinates; for example, a 200 by 30 box gives the local point (100, 30) before
                // translation.
                _searchHelp.Show(MainGrid,
                    SearchBox.TranslatePoint(
                        new System.Windows.Point(SearchBox.ActualWidth/2, SearchBox.ActualHeight),
                        MainGrid));
                // Any key press in the search box, including the first typed character, closes the
                // hint.
                SearchBox.PreviewKeyDown += OnSearchBoxOnPreviewKeyDown;
            }
            else if (Preferences.Preferences.Instance.LaunchCount == 3 &&
                     !Preferences.Preferences.Instance.EverOpenedSettingsWindow)
            {
                // Settings
                _settingsHelp = new InAppNotificationPopup();
                _settingsHelp.Text = Strings.InteractiveHelpHandler_Help_SettingsHelpText;
                _settingsHelp.ButtonText = Strings.InteractiveHelpHandler_Help_Dismiss;
                _settingsHelp.Background = (Brush) Application.Current.FindResource("HighlightLightBrush");
                _settingsHelp.Command = new RelayCommand(_settingsHelp.Close);
                _settingsHelp.Show(MainGrid,
                    SettingsButton.TranslatePoint(
                        new System.Windows.Point(SettingsButton.ActualWidth/2, SettingsButton.ActualHeight),
                        MainGrid));
                SettingsButton.PreviewMouseDown += OnSettingsButtonOnPreviewMouseDown;
            }

            // This check does not depend on the launch count, so the download listener can be
            // registered on any launch.
            if (!Preferences.Preferences.Instance.ShowedLibraryHintWindow)
            {
                Messenger.Default.Register<DownloadFinishedMessage>(this, DownloadFinished);
            }
        }

        private void DownloadFinished(DownloadFinishedMessage obj)
        {
            // Downloads still in a temporary location do not trigger the hint, and the listener
            // stays registered for the next one.
            if (obj.Download.IsInTemp)
            {
                return;
            }

            // Don't do the library hint twice
            Preferences.Preferences.Instance.ShowedLibraryHintWindow = true;
            // The flag is set and the listener removed before the entry is located, so if
            // navigation is not ready below, this hint is skipped for good rather than retried.
            Messenger.Default.Unregister<DownloadFinishedMessage>(this);

            // The origin serves as the marker for an entry not found.
            var point = new System.Windows.Point(0, 0);
            foreach (var item in NavigationView.Items)
            {
                if (item == Navigation.Navigation.LibraryNavigationEntry)
                {
                    // ContainerFromItem gives null for an item with no generated container; the
                    // loop then keeps looking, and point stays at the origin.
                    var container = NavigationView.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                    if (container != null)
                    {
                        point = container.TranslatePoint(new System.Windows.Point(container.ActualWidth/2, container.ActualHeight),
                            MainGrid);
                        break;
                    }
                }
            }

            // A translated Y within 0.1 of zero is treated as the origin marker, meaning no
            // container was found.
            if (Math.Abs(point.Y - 0) < .1)
            {
                return; // Navigation not loaded, bail out
            }

            // If the user navigates away, we'll just remove the hint window
            NavigationView.SelectionChanged += OnNavigationSelectionChanged;

            _libraryHelp = new InAppNotificationPopup();
            _libraryHelp.Text = Strings.InteractiveHelpHandler_LibraryHelpText;
            _libraryHelp.ButtonText = Strings.InteractiveHelpHandler_Help_Dismiss;
            _libraryHelp.Background = (Brush) Application.Current.FindResource("HighlightLightBrush");
            _libraryHelp.Command = new RelayCommand(_libraryHelp.Close);
            _libraryHelp.Show(MainGrid, point);

            // Close this window when the settings tab is clicked
            SettingsButton.PreviewMouseDown += OnSettingsButtonOnPreviewMouseDown;
        }

        private void OnNavigationSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler unsubscribes on the first selection change, whether or not the hint is
            // still open.
            NavigationView.SelectionChanged -= OnNavigationSelectionChanged;
            if (_libraryHelp != null)
            {
                _libraryHelp.Close();
                _libraryHelp = null;
            }
        }

        /// <summary>
        /// One press on the settings button closes whichever of the settings and library hints is
        /// open, then the handler removes itself.
        /// </summary>
        private void OnSettingsButtonOnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_settingsHelp != null)
            {
                _settingsHelp.Close();
                _settingsHelp = null;
            }
            if (_libraryHelp != null)
            {
                _libraryHelp.Close();
                _libraryHelp = null;
            }
            SettingsButton.PreviewMouseDown -= OnSettingsButtonOnPreviewMouseDown;
        }

        /// <summary>
        /// Runs before the search box handles the key: it closes the search hint and unsubscribes.
        /// </summary>
        private void OnSearchBoxOnPreviewKeyDown(object sender, KeyEventArgs args)
        {
            if (_searchHelp != null)
            {
                _searchHelp.Close();
                _searchHelp = null;
            }
            SearchBox.PreviewKeyDown -= OnSearchBoxOnPreviewKeyDown;
        }
    }
}
