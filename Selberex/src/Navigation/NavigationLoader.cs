/*
 * Builds sidebar navigation entries by querying the backend through a protocol connection resolved
 * from the kernel, and hands each batch to a callback supplied by the caller. LoadNavigation
 * queues four independent requests. One asks for newsgroup categories. The other three are
 * two-step lookups for the movies, forum and text-group URLs: each first checks an enabled flag
 * and only then asks for the URL. Each answered request that passes its check delivers its own
 * batch, so the callback can run up to four separate times. Each entry builds its page lazily
 * through a delegate.
 */
using System;
using System.Collections.Generic;
using Selberex.Panes;
using Selberex.Protocol;
using Selberex.Resources;
using Selberex.Util;
using Selberex.Preferences;
using Ninject;

namespace Selberex.Navigation
{
    internal class NavigationLoader
    {
        /// <summary>
        /// Used to resolve the protocol connection again for every request, including the nested
        /// URL requests.
        /// </summary>
        private readonly IKernel _kernel;

        public NavigationLoader(IKernel kernel)
        {
            this._kernel = kernel;
        }

        /// <summary>
        /// Each queued request reports separately, so the callback can receive several batches, and
        /// it receives none for a disabled feature.
        /// </summary>
        public void LoadNavigation(Action<IEnumerable<NavigationEntry>> loadedNavigationEntries)
        {
            // NEWSGROUP CATEGORIES

            var language = Preferences.Preferences.Instance.Language;
            // Asks the browse module for categories in the preferred language; the success handler
            // passes the reply's categories parameter to HandleNewsgroupCategories.
            _kernel.Get<ProtocolConnection>().QueueRequest(
                new ProtocolRequest("browse", "request_newsgroup_categories", new Dictionary<string, object> {{"language", language}},
                    ProtocolRequest.RequestPriority.PriorityNormal), response => loadedNavigationEntries(HandleNewsgroupCategories(response.Parameter["categories"])), null, 300000);

            // SPECIAL URLs

            // Movies

            LoadOneUrl("get_movies_enabled", "get_movies_url", HandleMovies, loadedNavigationEntries);

            // Forum

            LoadOneUrl("get_forums_enabled", "get_forum_url", HandleForum, loadedNavigationEntries);

            // Text groups

            LoadOneUrl("get_textgroups_enabled", "get_textgroups_base_url", HandleTextgroups, loadedNavigationEntries);
        }

        /// <summary>
        /// Signature of the handlers that turn a URL reply's parameters into entries.
        /// </summary>
        private delegate IEnumerable<NavigationEntry> HandleEntry(IDictionary<string, object> parameters);

        /// <summary>
        /// Two-step lookup: asks the daemon for the isEnabled key, and only when its value is true
        /// queues a second request for urlKey. That reply's parameters go to handleEntry, and its
        /// result goes to the callback.
        /// </summary>
        private void LoadOneUrl(string isEnabled, string urlKey, HandleEntry handleEntry, Action<IEnumerable<NavigationEntry>> loadedNavigationEntries)
        {
            _kernel.Get<ProtocolConnection>().QueueRequest(
                new ProtocolRequest("daemon", isEnabled, null,
                    ProtocolRequest.RequestPriority.PriorityNormal), response =>
                                                                         {
                                                                             bool value = response.Parameter["value"];
                                                                             // A false flag ends the chain here, so no URL
                                                                             // request is made and the callback is not called for
                                                                             // this feature.
                                                                             if (!value)
                                                                                 return;
                                                                             // Determine URL
                                                                             _kernel.Get<ProtocolConnection>().QueueRequest(
                                                                                 new ProtocolRequest("daemon", urlKey, null,
                                                                                     ProtocolRequest.RequestPriority.
                                                                                         PriorityNormal), r => { loadedNavigationEntries(handleEntry(r.Parameter)); }, null, 300000);
                                                                         }, null, 300000);
        }

        /// <summary>
        /// Yields one Text entry in the extra group. The cast and Uri parse of the value parameter
        /// sit inside the lambda, so they run only when the page is created, and a malformed URL
        /// fails then rather than during loading.
        /// </summary>
        private IEnumerable<NavigationEntry> HandleTextgroups(IDictionary<string, object> parameter)
        {
            return new[]
                       {
                           new NavigationEntry(Strings.NavigationLoader_Text, NavigationGroup.ExtraNavigationGroup,
                                               "pack://application:,,,/Resources/sidebar/envelope.png",
                                               navigationEntry => new TextGroupPage(new TextGroupViewModel(new Uri((string) parameter["value"]))))
                       };
        }

        /// <summary>
        /// Same shape as HandleTextgroups, but the page is a generic web page for movies.
        /// </summary>
        private IEnumerable<NavigationEntry> HandleMovies(IDictionary<string, object> parameter)
        {
            return new[]
                       {
                           new NavigationEntry(Strings.Navigation_StaticNavigationEntries_Movies,
                                               NavigationGroup.ExtraNavigationGroup,
                                               "pack://application:,,,/Resources/sidebar/movie.png",
                                               navigationEntry => new WebPage(new WebPageViewModel(new Uri((string) parameter["value"]))))
                       };
        }

        /// <summary>
        /// Unlike the other URL handlers, this one passes the forum URL through
        /// VersionUtils.ReplaceVersionAndLanguage before building the Uri.
        /// </summary>
        private IEnumerable<NavigationEntry> HandleForum(IDictionary<string, object> parameter)
        {
            return new[]
                       {
                           new NavigationEntry(Strings.Navigation_StaticNavigationEntries_Forum,
                                               NavigationGroup.ExtraNavigationGroup,
                                               "pack://application:,,,/Resources/sidebar/chat.png",
                                               navigationEntry => new WebPage(new WebPageViewModel(new Uri(VersionUtils.ReplaceVersionAndLanguage((string) parameter["value"])))))
                       };
        }

        /// <summary>
        /// Each category is read through its name, newsgroups and source keys, and each newsgroups
        /// item through its newsgroup key. Example: a category with source user and newsgroups a
        /// and b yields a CustomCategoryNavigationItem that also lists a and b. Any other source
        /// yields a plain NavigationEntry.
        /// </summary>
        private IEnumerable<NavigationEntry> HandleNewsgroupCategories(dynamic categories)
        {
            List<NavigationEntry> entries = new List<NavigationEntry>();
            foreach (dynamic category in categories)
            {
                string name = category["name"];
                IList<string> newsgroups = new List<string>();
                foreach (dynamic newsgroupObj in category["newsgroups"])
                {
                    newsgroups.Add((string) newsgroupObj["newsgroup"]);
                }

                // The lambda captures this iteration's name and newsgroups list, so each entry's
                // page browses its own category. The view model receives App.Kernel rather than
                // the injected _kernel.
                NavigationEntry.PageCreationDelegateType pageCreationDelegate =
                    d => new BrowsePage(new BrowsePageViewModel(App.Kernel, name, newsgroups));

                string categorySource = category["source"];
                // String equality here is ordinal and case-sensitive, so only the exact value user
                // selects the custom item.
                if (categorySource == "user")
                {
                    var navigationItem = new CustomCategoryNavigationItem(name, NavigationGroup.CategoryNavigationGroup, "pack://application:,,,/Resources/sidebar/browse.png", pageCreationDelegate);
                    // Copies the names into the item's own Newsgroups collection; this is separate
                    // from the list the page delegate captured.
                    foreach (string newsgroup in newsgroups)
                    {
                        navigationItem.Newsgroups.Add(newsgroup);
                    }
                    entries.Add(navigationItem);
                }
                else
                {
                    entries.Add(new NavigationEntry(name, NavigationGroup.CategoryNavigationGroup, "pack://application:,,,/Resources/sidebar/browse.png", pageCreationDelegate));
                }

            }
            return entries;
        }
    }
}
