/*
 * Keeps the smart-search entries of a shared navigation list in step with the server. Messages
 * from the default messenger drive the create, update, edit and mark-seen actions. Each action
 * queues a ProtocolRequest on a ProtocolConnection taken from the kernel, and its success callback
 * adjusts the local entries. Login reloads the list and starts a 30-minute timer that refreshes
 * badge counts through SmartSearchUpdater, and logout stops that timer. When no smart searches
 * exist, a documentation entry stands in their place, and a failed list fetch is retried after
 * five seconds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using Selberex.Messages;
using Selberex.Navigation;
using Selberex.Panes;
using Selberex.Protocol;
using Selberex.Resources;
using Selberex.SmartSearch.Messages;
using Ninject;
using Newtonsoft.Json.Linq;

namespace Selberex.SmartSearch
{
    public class SmartSearchHandler
    {
        private readonly IKernel _kernel;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SmartSearchHandler));

        /// <summary>
        /// Owned by the caller and shared with other entries; this handler adds and removes only
        /// its own smart-search and documentation entries.
        /// </summary>
        private readonly ObservableCollection<NavigationEntry> _navigationList;
        /// <summary>
        /// Mirrors the smart-search entries this handler put into _navigationList. It is used to
        /// find entries by id and to decide whether the documentation entry belongs in the list.
        /// </summary>
        private readonly IList<SmartSearchNavigationEntry> _smartSearchNavigationEntries =
            new List<SmartSearchNavigationEntry>();
        /// <summary>
        /// Null whenever the documentation entry is not in _navigationList.
        /// </summary>
        private NavigationEntry _documentationEntry;
        /// <summary>
        /// The update run in progress, or null between runs; UpdatingDone resets it.
        /// </summary>
        private SmartSearchUpdater _smartSearchUpdater;
        /// <summary>
        /// Started on login and stopped on logout, so badge counts refresh only while a session
        /// exists.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer _smartSearchUpdateTimer;
        private readonly static TimeSpan SmartSearchUpdateTimeSpan = TimeSpan.FromMinutes(30.0);
        /// <summary>
        /// Holds the retry timer started last; each failed fetch overwrites it with a new timer.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _retryTimer;


        public SmartSearchHandler(IKernel kernel, ObservableCollection<NavigationEntry> navigationList)
        {
            _kernel = kernel;

            _navigationList = navigationList;

            // Each registration uses this instance as the recipient, so the handlers run for as
            // long as the messenger keeps that registration.
            Messenger.Default.Register<CreateSmartSearchMessage>(this, OnCreateSaveSearchMessage);
            Messenger.Default.Register<UpdateSmartSearchMessage>(this, OnUpdateSmartSearchMessage);
            Messenger.Default.Register<HighestFilegroupSeenUpdate>(this, OnHighestFilegroupSeenUpdateMessage);
            Messenger.Default.Register<EditSmartSearchMessage>(this, x => EditSmartSearch(x.SmartSearchId));

            Messenger.Default.Register<LoggedInMessage>(this, OnLoggedIn);
            Messenger.Default.Register<LoggedOutMessage>(this, OnLoggedOut);

            // Bound to the application's dispatcher, so ticks run on that dispatcher's thread;
            // Application.Current must exist when the handler is built.
            _smartSearchUpdateTimer = new System.Windows.Threading.DispatcherTimer(SmartSearchUpdateTimeSpan,
                System.Windows.Threading.DispatcherPriority.Normal, OnSmartSearchUpdateTimer,
                System.Windows.Application.Current.Dispatcher);
        }

        private void OnLoggedOut(LoggedOutMessage obj)
        {
            _smartSearchUpdateTimer.Stop();
        }

        private void OnLoggedIn(LoggedInMessage obj)
        {
            // The reload runs before the timer starts, so the first refresh comes from
            // HandleSmartSearchList rather than from a timer tick.
            ReloadSmartSearches();
            _smartSearchUpdateTimer.Start();
        }

        private void OnSmartSearchUpdateTimer(object sender, EventArgs e)
        {
            UpdateSmartSearches();
        }

        private void OnHighestFilegroupSeenUpdateMessage(HighestFilegroupSeenUpdate message)
        {
            IDictionary<string, object> parameters = new Dictionary<string, object>();

            parameters.Add("id", message.SmartSearchId);

            DateTime date = message.LatestSeenFilegroupTimestamp;

            // A timestamp more than 12 hours ahead of the local clock is replaced with now.
            // Example: at 10:00 a timestamp of 06:00 the next day is 20 hours ahead and becomes
            // 10:00, while 20:00 the same day is 10 hours ahead and is sent unchanged.
            if (message.LatestSeenFilegroupTimestamp - DateTime.Now > TimeSpan.FromHours(12))
            {
                date = DateTime.Now;
            }

            // The "o" format is the ISO 8601 round-trip form, so the server receives the full
            // date, time and offset information.
            parameters.Add("latest_seen", date.ToString("o"));

            ProtocolConnection connection = _kernel.Get<ProtocolConnection>();
            connection.QueueRequest(new ProtocolRequest("smart_search", "set_latest_seen", parameters, ProtocolRequest.RequestPriority.PriorityNormal),
                delegate(ProtocolResponse response)
                {
                    // The badge is cleared only after the server confirms. If the entry was
                    // removed in the meantime, the lookup returns null and nothing changes.
                    SmartSearchNavigationEntry navigationEntry = _smartSearchNavigationEntries.FirstOrDefault(x => x.SmartSearchId == message.SmartSearchId);

                    if (navigationEntry != null)
                    {
                        navigationEntry.BadgeCount = 0;
                    }
                },
                delegate(ProtocolConnection.ProtocolConnectionError error, string message1, ProtocolResponse response)
                {
                    Logger.ErrorFormat("Couldn't set latest seen filegroup: {0}", message1);
                });
        }

        private void OnUpdateSmartSearchMessage(UpdateSmartSearchMessage message)
        {
            // Id, name, query and language are always sent; the optional fields below are added
            // only when non-null, so unset fields are absent from the request rather than sent as
            // null.
            IDictionary<string, object> parameters = new Dictionary<string, object>();

            parameters.Add("id", message.SmartSearch.Id);
            parameters.Add("name", message.SmartSearch.Name);
            parameters.Add("query", message.SmartSearch.Query);
            parameters.Add("language", message.SmartSearch.Language);

            if (message.SmartSearch.MediaType != null)
            {
                parameters.Add("media_type", message.SmartSearch.MediaType);
            }

            if (message.SmartSearch.SearchPredicates != null)
            {
                parameters.Add("search_predicates", message.SmartSearch.SearchPredicates);
            }

            if (message.SmartSearch.UIHints != null)
            {
                parameters.Add("ui_hints", message.SmartSearch.UIHints);
            }

            // On success other listeners learn of the edit first, then the sidebar entry takes the
            // new name and query; on failure the local entry stays as it was.
            SendAddOrUpdateRequest(parameters, delegate(ProtocolResponse response)
            {
                    // Store this update in the local smart searches instances
                    Messenger.Default.Send(new UserEditedSmartSearchMessage(message.SmartSearch));
                    UpdateSmartSearchNavigation(message.SmartSearch.Id, message.SmartSearch.Name, message.SmartSearch.Query);
                });
        }

        private void OnCreateSaveSearchMessage(CreateSmartSearchMessage message)
        {
            IDictionary<string, object> parameters = new Dictionary<string, object>();

            parameters.Add("name", message.Name);
            parameters.Add("query", message.Query);
            parameters.Add("language", message.Language);

            // None is left out of the request entirely; any other value is turned into its
            // protocol string by Serialize.
            if (message.MediaType != Models.Filegroup.MediaTypeEnum.None)
            {
                parameters.Add("media_type", Serialize(message.MediaType));
            }

            if (message.SearchPredicates != null)
            {
                parameters.Add("search_predicates", message.SearchPredicates);
            }

            if (message.UIHints != null)
            {
                parameters.Add("ui_hints", message.UIHints);
            }

            // No "id" is sent, so the server creates a new search and returns its id in
            // response.Parameter["id"], which is cast to int here.
            SendAddOrUpdateRequest(parameters, delegate(ProtocolResponse response)
                {
                    // change the id to the id the server gave us
                    NavigationEntry navigationItem = AddSmartSearchNavigation((int)response.Parameter["id"], message.Name, message.Query);

                    // The new entry makes the count at least one, so the documentation entry is
                    // taken out if it is showing.
                    MaybeRemoveDocumentationNavigationEntry();

                    // Message have to be send in this order, so that the navigationBar have the right Selected item when
                    // it starts to build the new searches result view
                    Messenger.Default.Send(new NavigateMessage(navigationItem));
                });
        }

        /// <summary>
        /// Shared by create and update: the server call is the same "add_or_replace", and callers
        /// differ only in whether "id" is present and in their success action.
        /// </summary>
        private void SendAddOrUpdateRequest(IDictionary<string, object> parameters, Action<ProtocolResponse> successAction)
        {
            ProtocolRequest request = new ProtocolRequest("smart_search", "add_or_replace", parameters, ProtocolRequest.RequestPriority.PriorityNormal);
            ProtocolConnection connection = _kernel.Get<ProtocolConnection>();

            connection.QueueRequest(request,
                delegate(ProtocolResponse response)
                {
                    successAction.Invoke(response);
                },
                delegate(ProtocolConnection.ProtocolConnectionError error, string errorMessage, ProtocolResponse response)
                {
                    Messenger.Default.Send(new ErrorMessage("Could not create smart search.",
                        "The smart search could not be created. Contact the support with the error details.", errorMessage));
                });
        }

        /// <summary>
        /// Acts only when at least one smart search exists and the documentation entry is present;
        /// otherwise it leaves the list alone.
        /// </summary>
        private void MaybeRemoveDocumentationNavigationEntry()
        {
            if (_smartSearchNavigationEntries.Count == 0)
            {
                return;
            }

            if (_documentationEntry == null)
            {
                return;
            }

            _navigationList.Remove(_documentationEntry);
            _documentationEntry = null;
        }

        /// <summary>
        /// Adds the documentation entry only when there are no smart searches, and records it so it
        /// can be removed later.
        /// </summary>
        private void MaybeAddDocumentationNavigationEntry()
        {
            if (_smartSearchNavigationEntries.Count > 0)
            {
                return;
            }

            _documentationEntry = new NavigationEntry(Strings.SmartSearchHandler_DocumentationNavigationEntryTitle,
                NavigationGroup.SmartSearchNavigationGroup,
                "pack://application:,,,/Resources/sidebar/search.png",
                d => new SmartSearchExplanationPage());

            _navigationList.Add(_documentationEntry);
        }

        /// <summary>
        /// Local state is cleared before the asynchronous fetch, so the sidebar shows no
        /// smart-search entries until the list response arrives and HandleSmartSearchList rebuilds
        /// them.
        /// </summary>
        private void ReloadSmartSearches()
        {
            // Remove all smart search entries
            foreach (SmartSearchNavigationEntry item in _smartSearchNavigationEntries)
            {
                _navigationList.Remove(item);
            }

            // Remove documentation entry if it exists
            if (_documentationEntry != null)
            {
                _navigationList.Remove(_documentationEntry);
            }

            _smartSearchNavigationEntries.Clear();
            _documentationEntry = null;

            ProtocolConnection connection = _kernel.Get<ProtocolConnection>();
            connection.QueueRequest(new ProtocolRequest("smart_search", "list", null, ProtocolRequest.RequestPriority.PriorityNormal),
                HandleSmartSearchList,
                delegate(ProtocolConnection.ProtocolConnectionError error, string message, ProtocolResponse response)
                {
                    Logger.ErrorFormat("Couldn't fetch smart searches: {0}", message);
                    QueueRetry();
                });
        }

        private void HandleSmartSearchList(ProtocolResponse response)
        {
            // Expects "smart_searches" to be an array of objects, each with "id", "name" and
            // "query".
            foreach (JObject item in response.Parameter["smart_searches"])
            {
                AddSmartSearchNavigation(item["id"].Value<int>(), item["name"].ToString(), item["query"].ToString());
            }

            // Because the reload cleared the documentation entry, this pair leaves it in place
            // only when the server returned no smart searches. With one or more searches the first
            // call returns early and the second finds nothing to remove.
            MaybeAddDocumentationNavigationEntry();

            // Do not leave the documentation page up when an search query is done
            MaybeRemoveDocumentationNavigationEntry();

            // Badge counts are fetched for the freshly loaded ids.
            UpdateSmartSearches();
        }

        /// <summary>
        /// Called by the 30-minute timer and after every list load. Any run in progress is
        /// cancelled first, so one updater at a time reports counts into the entries.
        /// </summary>
        public void UpdateSmartSearches()
        {
            // Update smart searches, if it already exists, cancel it
            if (_smartSearchUpdater != null)
            {
                _smartSearchUpdater.Cancel();
            }

            _smartSearchUpdater = new SmartSearchUpdater(_kernel, _smartSearchNavigationEntries.Select(x => x.SmartSearchId));
            _smartSearchUpdater.SmartSearchUpdated += OnSmartSearchUpdated;
            // Clears the field when the run finishes, so the next call does not cancel an updater
            // that has already ended.
            _smartSearchUpdater.UpdatingDone += delegate
                {
                    _smartSearchUpdater = null;
                };

            _smartSearchUpdater.Start();
        }

        private void OnSmartSearchUpdated(object sender, SmartSearchUpdatedEventArgs e)
        {
            // Results for ids no longer in the list, for example after a removal, are dropped.
            SmartSearchNavigationEntry navigationEntry = _smartSearchNavigationEntries.FirstOrDefault(x => x.SmartSearchId == e.SmartSearchId);
	        if (navigationEntry == null)
	        {
	            return;
	        }

            navigationEntry.BadgeCount = e.NewFilegroupsCount;

            // The count is also broadcast so other views can show it, not just the sidebar badge.
            Messenger.Default.Send(new SmartSearchNewFilegroupCountUpdatedMessage(e.SmartSearchId, e.NewFilegroupsCount));
        }

        /// <summary>
        /// The entry goes into both lists, keeping _smartSearchNavigationEntries in step with
        /// _navigationList; the caller gets it back so it can navigate to it.
        /// </summary>
        private NavigationEntry AddSmartSearchNavigation(int smartSearchId, string name, string query)
        {
            SmartSearchNavigationEntry navigationEntry =
                new SmartSearchNavigationEntry(name, NavigationGroup.SmartSearchNavigationGroup,
                                     "pack://application:,,,/Resources/sidebar/search.png",
                                     smartSearchId, query);

            _smartSearchNavigationEntries.Add(navigationEntry);
            _navigationList.Add(navigationEntry);

            return navigationEntry;
        }

        /// <summary>
        /// Every entry with a matching id is updated in place; if none matches, nothing changes.
        /// </summary>
        private void UpdateSmartSearchNavigation(long smartSearchId, string name, string query)
        {
            foreach (SmartSearchNavigationEntry navigationEntry in _smartSearchNavigationEntries)
            {
                if (navigationEntry.SmartSearchId == smartSearchId)
                {
                    navigationEntry.Name = name;
                    navigationEntry.Query = query;
                }
            }
        }

        /// <summary>
        /// Only Video and Music have names. Any other value gives "unknown", though the create path
        /// never passes None here.
        /// </summary>
        private static string Serialize(Models.Filegroup.MediaTypeEnum mediaType)
        {
            switch (mediaType)
            {
                case Models.Filegroup.MediaTypeEnum.Video:
                    return "video";

                case Models.Filegroup.MediaTypeEnum.Music:
                    return "music";

                default:
                    return "unknown";
            }
        }

        /// <summary>
        /// Queue a retry for fetching the smart search list
        /// </summary>
        private void QueueRetry()
        {
            // Each failed fetch starts its own one-off timer at SystemIdle priority, so the retry
            // waits at least five seconds and until the dispatcher is idle.
            _retryTimer = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromSeconds(5),
                System.Windows.Threading.DispatcherPriority.SystemIdle, OnRetry,
                System.Windows.Application.Current.Dispatcher);
            _retryTimer.Start();
        }

        /// <summary>
        /// Handler for retry timer hit, this retries fetching the smart search list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnRetry(object sender, EventArgs e)
        {
            // The timer that fired is stopped, not the one in the field: overlapping failures each
            // start their own timer, and each of them fires once.
            ReloadSmartSearches();
            ((System.Windows.Threading.DispatcherTimer) sender).Stop();
            // Cleared once the retry has been issued; a failure of that reload queues a new timer
            // through QueueRetry.
            _retryTimer = null;
        }

        /// <summary>
        /// Remove a smart search navigation item
        /// </summary>
        /// <param name="navigationItem">The navigation item to remove</param>
        public void Remove(SmartSearchNavigationEntry navigationItem)
        {
            // The entry disappears locally before the server answers. If the remove request fails,
            // the full reload rebuilds the sidebar from the server's list.
            _navigationList.Remove(navigationItem);
            _smartSearchNavigationEntries.Remove(navigationItem);

            if (_smartSearchNavigationEntries.Count == 0)
            {
                // With the last search gone, the documentation entry takes its place.
                MaybeAddDocumentationNavigationEntry();
            }

            ProtocolConnection connection = _kernel.Get<ProtocolConnection>();
            // The success callback is empty because the local state was already changed above.
            connection.QueueRequest(new ProtocolRequest("smart_search", "remove", new Dictionary<string, object> { { "id", navigationItem.SmartSearchId } }, ProtocolRequest.RequestPriority.PriorityNormal),
                delegate { },
                delegate
                    {
                        ReloadSmartSearches();
                    }
            );
        }

        /// <summary>
        /// Opens a window for editing search
        /// </summary>
        /// <param name="smartSearchId">The ID of the smart search to edit</param>
        private void EditSmartSearch(int smartSearchId)
        {
            // Each edit message opens a new non-modal window; Show returns at once, and the
            // window's view model works from the smart search id.
            var viewModel = new SmartSearchEditViewModel(_kernel, smartSearchId);
            var window = new SmartSearchEditWindow(viewModel);
            window.Show();
        }
    }
}
