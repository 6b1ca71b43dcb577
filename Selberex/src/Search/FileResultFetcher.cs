/*
 * Runs one page of a music file search over a ProtocolConnection and reports the outcome through
 * events. FetchResults sends a search_files request with the query and paging window. On reply,
 * OnGetSearchResults wraps each returned file in a SearchFileDataGridItem tagged with the query
 * and raises FetchedResults; on failure, OnError raises FetchError. The connection taken from the
 * kernel is kept so Cancel can stop the latest request.
 */
using System.Collections.Generic;
using System.Linq;
using Selberex.Models;
using Selberex.Panes;
using Selberex.Protocol;
using Ninject;

namespace Selberex.Search
{
    /// <summary>
    /// FileResultFetcher reads Query again on every fetch, so a change applies to the next page
    /// requested.
    /// </summary>
    public class FileInputData
    {
        public FileInputData(string query)
        {
            Query = query;
        }

        public string Query { get; set; }
    }

    public class FileResultFetcher : IResultFetcher
    {
        private readonly IKernel _kernel;
        private readonly FileInputData _inputData;
        private ProtocolConnection _connection;

        public event FetchedResultsHandler FetchedResults;

        public void OnFetchedResults(FetchedResultsEventArgs args)
        {
            // The delegate is copied before the null test, so a handler removed in between cannot
            // lead to a call on null.
            FetchedResultsHandler handler = FetchedResults;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        public event FetchErrorHandler FetchError;

        public void OnFetchError(FetchErrorEventArgs args)
        {
            FetchErrorHandler handler = FetchError;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        public FileResultFetcher(IKernel kernel, FileInputData inputData)
        {
            _kernel = kernel;
            _inputData = inputData;
        }

        public void FetchResults(int start, int rows, int currentRows)
        {
            // The category is fixed to music regardless of the caller; only the query and window
            // vary.
            var parameters = new Dictionary<string, object>
                                 {
                                     {"query", _inputData.Query},
                                     {"start", start},
                                     {"rows", rows},
                                     {"category", "music"},
                                 };
            var request = new ProtocolRequest("search", "search_files", parameters,
                                              ProtocolRequest.RequestPriority.PriorityNormal);
            // Overwrites the stored connection, so Cancel reaches only the most recent request.
            _connection = _kernel.Get<ProtocolConnection>();
            _connection.QueueRequest(request,
                                     delegate(ProtocolResponse response)
                                         {
                                             OnGetSearchResults(response, start, rows, currentRows);
                                         },
                                     OnError,
                                     5 * 60*1000
                );
        }

        public void Cancel()
        {
            if (_connection == null)
            {
                return;
            }
            _connection.Cancel();
        }

        private void OnError(ProtocolConnection.ProtocolConnectionError error, string message, ProtocolResponse response)
        {
            OnFetchError(new FetchErrorEventArgs(error, message, response));
        }

        private void OnGetSearchResults(ProtocolResponse response, int start, int rows, int currentRows)
        {
            IList<IDataGridItem> list = new List<IDataGridItem>();
            foreach (dynamic obj in response.Parameter["files"])
            {
                File file = File.FromResponse(obj);
                list.Add(new SearchFileDataGridItem(file) {SearchString = _inputData.Query});
            }
            // The second argument is true when the rows gathered so far plus this page reach start
            // + rows. For example, currentRows 50, start 50, rows 50 and 50 files returned give
            // 100 == 100, true; 30 files give 80, false.
            OnFetchedResults(new FetchedResultsEventArgs(list, (currentRows + list.Count) == (start + rows), start, rows,
                                                         response));
        }
    }
}
