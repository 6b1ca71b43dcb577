/*
 * Builds the sidebar's fixed navigation entries, each pairing a localized title, a group, an icon
 * pack URI and a lambda that creates the page, usually with a view model built from App.Kernel.
 * StaticNavigationEntries returns a new list on each call. The three static entries are the same
 * instances in every list, while the two picture entries are created fresh each time.
 */
using System.Collections.Generic;
using Selberex.Panes;

namespace Selberex.Navigation
{
    class Navigation {
        /// <summary>
        /// The order is Usenet search, downloads, picture search, picture browse, then library,
        /// even though the library entry belongs to the Usenet group.
        /// </summary>
        public static IList<NavigationEntry> StaticNavigationEntries() {
            return new List<NavigationEntry> {
                DefaultSearchPageNavigationEntry,
                DownloadNavigationEntry,
                new NavigationEntry(Resources.Strings.Navigation_StaticNavigationEntries_Search, NavigationGroup.PictureNavigationGroup, "pack://application:,,,/Resources/sidebar/search.png", (entry) => new PictureSearchPage(new PictureSearchPageViewModel(App.Kernel))),
                new NavigationEntry(Resources.Strings.Navigation_StaticNavigationEntries_Browse, NavigationGroup.PictureNavigationGroup, "pack://application:,,,/Resources/sidebar/browse.png", (entry) => new PictureBrowsePage(new PictureBrowsePageViewModel(App.Kernel))),
                LibraryNavigationEntry,
            };
        }

        /// <summary>
        /// The factory ignores its entry argument, and each invocation creates a new page and view
        /// model.
        /// </summary>
        public static NavigationEntry DefaultSearchPageNavigationEntry = new NavigationEntry(Resources.Strings.Navigation_StaticNavigationEntries_Search, NavigationGroup.UsenetNavigationGroup, "pack://application:,,,/Resources/sidebar/search.png", (entry) => new SearchPage(new SearchPageViewModel(App.Kernel)));
        /// <summary>
        /// Unlike the other entries, the downloads page is created without a view model from
        /// App.Kernel.
        /// </summary>
        public static NavigationEntry DownloadNavigationEntry = new NavigationEntry(Resources.Strings.Navigation_StaticNavigationEntries_Downloads, NavigationGroup.UsenetNavigationGroup, "pack://application:,,,/Resources/sidebar/download.png", (entry) => new DownloadPage());
        public static NavigationEntry LibraryNavigationEntry = new NavigationEntry(Resources.Strings.Navigation_StaticNavigationEntries_Library, NavigationGroup.UsenetNavigationGroup, "pack://application:,,,/Resources/sidebar/cabinet.png", (entry) => new LibraryPage(new LibraryPageViewModel(App.Kernel)));
    }
}
