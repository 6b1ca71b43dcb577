/*
 * Backs the library page by requesting library entries in batches of twenty, with the current
 * filter, sort and title text as parameters, and appending each returned row as a wrapper to an
 * observable list. Changing the filter, the sort or the title clears the list and starts again at
 * offset zero, while LoadMoreEntries continues from the count of rows received so far. For each
 * new row, a second request fetches its size, type and files, which are kept in a one-minute cache
 * by entry id. Deletion messages remove the matching row, and finished downloads reload the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using Selberex.Library;
using Selberex.Messages;
using Selberex.Models;
using Selberex.Navigation;
using Selberex.Protocol;
using Selberex.Util;
using Ninject;
using Selberex.Resources;

namespace Selberex.Panes
{
    public class LibraryPageViewModel : ViewModelBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LibraryPageViewModel));

        private const int EntryBatchSize = 20;

        private readonly ObservableCollection<EntryViewLibraryEntryWrapper> _libraryEntries =
            new ObservableCollection<EntryViewLibraryEntryWrapper>();

        private readonly IKernel _kernel;
        /// <summary>
        /// Number of rows received since the last reload; it serves as the offset of the next
        /// batch.
        /// </summary>
        private int _currentOffset;
        private FilterType _filter;
        private readonly MemoryCache _cache = new MemoryCache();
        /// <summary>
        /// Connection of the pending list request, or null when none is pending.
        /// </summary>
        private ProtocolConnection _connection;
        /// <summary>
        /// True while a LoadMoreEntries batch is pending, so repeated calls do not request the same
        /// offset twice.
        /// </summary>
        private bool _loadingMoreEntries;
        /// <summary>
        /// Set once a batch comes back with no rows and cleared by Reload.
        /// </summary>
        private bool _noMoreEntries;
        private readonly ObservableCollection<SortEntryType> _sortEntries = new ObservableCollection<SortEntryType>();
        private SortEntryType _sortEntry;
        private string _titleFilter;

        public LibraryPageViewModel(IKernel kernel)
        {
            // The kernel must be stored before Filter is set, because the Filter setter reloads
            // and LoadEntries takes its connection from the kernel.
            _kernel = kernel;
            // This reload runs before any sort entry is chosen, so this first request carries no
            // sort parameters.
            Filter = FilterType.All;

            _sortEntries.Add(new SortEntryType(Strings.LibraryPageViewModel_Sort_Date, "date", "desc"));
            _sortEntries.Add(new SortEntryType(Strings.LibraryPageViewModel_Sort_Size, "size", "desc"));
            _sortEntries.Add(new SortEntryType(Strings.LibraryPageViewModel_Sort_Name, "title", "asc"));
            // Assigned to the field rather than the property, so no second reload starts.
            _sortEntry = _sortEntries[0];

            Messenger.Default.Register<LibraryEntryDeletedMessage>(this, LibraryEntryDeleted);
            // The message content is ignored; any finished download reloads the list from offset
            // zero.
            Messenger.Default.Register<DownloadFinishedMessage>(this, (x) => Reload());
        }

        public ObservableCollection<EntryViewLibraryEntryWrapper> LibraryEntries
        {
            get { return _libraryEntries; }
        }

        public FilterType Filter
        {
            get { return _filter; }
            set
            {
                _filter = value;
                Reload();
            }
        }

        public ObservableCollection<SortEntryType> SortEntries
        {
            get { return _sortEntries; }
        }

        public SortEntryType SortEntry
        {
            get { return _sortEntry; }
            set
            {
                _sortEntry = value;
                Reload();
            }
        }

        public string TitleFilter
        {
            get { return _titleFilter; }
            set
            {
                _titleFilter = value;
                Reload();
            }
        }

        /// <summary>
        /// Removes only the first row whose id matches; when no row matches, the list is left
        /// unchanged.
        /// </summary>
        private void LibraryEntryDeleted(LibraryEntryDeletedMessage obj)
        {
            for (var i = 0; i < _libraryEntries.Count; i++)
            {
                if (_libraryEntries[i].Entry.Id != obj.LibraryEntry.Id)
                    continue;
                _libraryEntries.RemoveAt(i);
                break;
            }
        }

        private void FetchFiles(EntryViewLibraryEntryWrapper libraryEntry)
        {
            // Cache keys are the entry id formatted with the invariant culture, the same form that
            // Put uses below.
            var filesCacheEntry = (FilesCacheEntry)_cache.Get(libraryEntry.Entry.Id.ToString(CultureInfo.InvariantCulture));
            if (filesCacheEntry != null)
            {
                libraryEntry.Entry.Size = filesCacheEntry.Size;
                libraryEntry.Entry.Type = filesCacheEntry.Type;
                libraryEntry.Entry.Files = filesCacheEntry.Files;
                return;
            }

            var conn = _kernel.Get<ProtocolConnection>();

            conn.QueueRequest(
                new ProtocolRequest("library", "categorize_library_entry", new Dictionary<string, object>
                                {
                                    {"id", libraryEntry.Entry.Id}
                                }, ProtocolRequest.RequestPriority.PriorityNormal),
                response =>
                {
                    // Empty entries are neither filled in nor cached, so each later fetch for them
                    // asks again.
                    if (response.Parameter["empty"])
                        return;

                    libraryEntry.Entry.Size = response.Parameter["size"];
                    libraryEntry.Entry.Type = MediaTypeHelper.TypeFromString((string)response.Parameter["type"]);

                    var files = new List<LibraryFile>();
                    foreach (var entry in response.Parameter["files"])
                    {
                        files.Add(LibraryFile.FromResponse(entry));
                    }
                    libraryEntry.Entry.Files = files;

                    // Cached for one minute, so rows rebuilt by a reload within that time take
                    // their data from the cache instead of a new request.
                    _cache.Put(libraryEntry.Entry.Id.ToString(CultureInfo.InvariantCulture),
                        new FilesCacheEntry(libraryEntry.Entry.Size, libraryEntry.Entry.Type, libraryEntry.Entry.Files), TimeSpan.FromMinutes(1));
                }, (error, s, arg3) => { }, 300000);
        }

        public void Reload()
        {
            _libraryEntries.Clear();
            _currentOffset = 0;
            _noMoreEntries = false;
            // Passes zero, because the offset was just reset.
            LoadEntries(_currentOffset);
        }

        public void LoadMoreEntries()
        {
            // Does nothing before the first batch has produced rows, while a batch is pending, or
            // after an empty batch has marked the end.
            if (_libraryEntries.Count == 0 || _loadingMoreEntries || _noMoreEntries)
                return;

            _loadingMoreEntries = true;
            LoadEntries(_currentOffset);
        }

        private void LoadEntries(int offset)
        {
            var parameters = new Dictionary<string, object>
                                 {
                                     {"rows", EntryBatchSize},
                                     {"offset", offset}
                                 };

            // All adds no filter key; the other values are mapped by FilterToFilterParameter.
            if (Filter != FilterType.All)
            {
                parameters["filter"] = FilterToFilterParameter(Filter);
            }

            if (SortEntry != null)
            {
                parameters["sort"] = SortEntry.Value;
                parameters["sort_direction"] = SortEntry.Direction;
            }

            if (!string.IsNullOrWhiteSpace(TitleFilter))
            {
                // Blank or whitespace-only text sends no title filter; any other text is trimmed
                // first.
                parameters["title_filter"] = TitleFilter.Trim();
            }

            // Any earlier pending list request is cancelled before a new connection is taken from
            // the kernel.
            if (_connection != null)
            {
                _connection.Cancel();
                _connection = null;
            }
            _connection = _kernel.Get<ProtocolConnection>();
            _connection.QueueRequest(new ProtocolRequest("library", "get_library_entries", parameters, ProtocolRequest.RequestPriority.PriorityNormal),
                response =>
                {
                    var rows = 0;

                    foreach (var entry in response.Parameter["entries"])
                    {
                        var wrapper = new EntryViewLibraryEntryWrapper(LibraryEntry.FromResult(entry), _kernel);
                        _libraryEntries.Add(wrapper);
                        FetchFiles(wrapper);

                        // Counting per row keeps the offset right for short batches: after batches
                        // of 20 and 7 rows, the next request asks for offset 27.
                        _currentOffset++;
                        rows++;
                    }

                    // Only an empty batch marks the end; a short batch still allows one more
                    // request, which then returns no rows.
                    if (rows == 0)
                        _noMoreEntries = true;

                    _connection = null;
                    _loadingMoreEntries = false;
                }, (error, message, response) =>
                {
                    // On error, the flags are cleared but _noMoreEntries is left alone, so a later
                    // LoadMoreEntries asks for the same offset again.
                    _loadingMoreEntries = false;
                    _connection = null;
                }, 300000);
        }

        private string FilterToFilterParameter(FilterType filter)
        {
            switch (filter)
            {
                case FilterType.All:
                    // Not reached from LoadEntries, which calls this only for values other than
                    // All.
                    return null;
                case FilterType.Music:
                    return "audio";
                case FilterType.Video:
                    return "video";
                case FilterType.Image:
                    return "image";
                default:
                    // Other and any value not listed above both map to "other".
                    return "other";
            }
        }

        public enum FilterType
        {
            All,
            Video,
            Music,
            Image,
            Other
        }

        /// <summary>
        /// Display is the label, and Value and Direction are sent as the sort and sort_direction
        /// parameters.
        /// </summary>
        public class SortEntryType
        {
            public SortEntryType(string display, string value, string direction)
            {
                Display = display;
                Value = value;
                Direction = direction;
            }

            public string Display { get; set; }
            public string Value { get; set; }
            public string Direction { get; set; }
        }

        /// <summary>
        /// Holds the data that FetchFiles copies onto an entry, stored in the cache under the entry
        /// id.
        /// </summary>
        private class FilesCacheEntry
        {
            public FilesCacheEntry(long size, MediaType type, IList<LibraryFile> files)
            {
                Size = size;
                Type = type;
                Files = files;
            }

            public long Size { get; private set; }
            public MediaType Type { get; private set; }
            public IList<LibraryFile> Files { get; private set; }
        }
    }
}
