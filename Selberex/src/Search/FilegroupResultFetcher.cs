/*
 * Runs one page of either a plain filegroup search or a saved smart search over the protocol, and
 * reports the resulting rows or an error as events. The constructor that is used decides which
 * input is set; FetchResults builds the matching request for a start offset and a row count,
 * queues it on a newly resolved connection, and keeps that connection so Cancel can stop it. When
 * the reply arrives, its base64 "raw" parameter is decoded to JSON, each document becomes a
 * SearchFilegroupDataGridItem tagged with the query text, and FetchedResults reports the page and
 * whether more rows remain. Parse failures and protocol errors both surface through FetchError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Selberex.Models;
using Selberex.Panes;
using Selberex.Protocol;
using Selberex.Resources;
using Ninject;
using Newtonsoft.Json;

namespace Selberex.Search
{
    public class FilegroupResultFetcher : IResultFetcher
    {
        private readonly IKernel _kernel;
        private readonly SmartSearchInputData _smartSearchInputData;
        private readonly SearchInputData _searchInputData;
        /// <summary>
        /// Holds only the connection of the latest FetchResults call, and Cancel acts on that one.
        /// </summary>
        private ProtocolConnection _connection;

        #region Implementation of IResultFetcher

        public event FetchedResultsHandler FetchedResults;
        public void OnFetchedResults(FetchedResultsEventArgs args)
        {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null check and the call cannot cause a null invocation.
            FetchedResultsHandler fetchedResultsHandler = FetchedResults;
            if (fetchedResultsHandler != null) fetchedResultsHandler(this, args);
        }

        public event FetchErrorHandler FetchError;
        public void OnFetchError(FetchErrorEventArgs args)
        {
            FetchErrorHandler fetchErrorHandler = FetchError;
            if (fetchErrorHandler != null) fetchErrorHandler(this, args);
        }
        #endregion

        /// <summary>
        /// Each constructor sets only one of the two input fields; FetchResults and Query check the
        /// plain search input first.
        /// </summary>
        public FilegroupResultFetcher(IKernel kernel, SearchInputData searchInputData)
        {
            _kernel = kernel;
            _searchInputData = searchInputData;
        }

        public FilegroupResultFetcher(IKernel kernel, SmartSearchInputData smartSearchInputData)
        {
            _kernel = kernel;
            _smartSearchInputData = smartSearchInputData;
        }

        private static IDictionary<string, object> GetFilegroupRequestBaseParameters(SearchInputData data, 
            int start, int rows)
        {
            // The "raw" flag pairs with OnGetSearchResults, which reads the reply from the
            // response's "raw" parameter.
            var parameter = new Dictionary<string, object>
            {
                { "start", start },
                { "rows", rows },
                { "language", data.Language},
                { "query", data.Query },
               
                { "search_predicates", data.SearchPredicates },
                { "raw", true },
            };

            
            // The media type is sent only when it is set and is not "unknown".
            if (data.MediaType != null && data.MediaType != "unknown")
            {
                parameter.Add("media_type", data.MediaType);
            }

            return parameter;
        }

        private IDictionary<string, object> GetSmartSearchRequestBaseParameters(SmartSearchInputData smartSearchInputData, 
            int start, int rows)
        {
            return new Dictionary<string, object>
            {
                { "start", start },
                { "rows", rows },
                { "id", smartSearchInputData.SmartSearchId },
                { "raw", true },
            };
        }

        public void FetchResults(int start, int rows, int currentRows)
        {
            ProtocolRequest request = null;
            if (_searchInputData != null)
            {
                var filterParameters = GetFilegroupRequestBaseParameters(_searchInputData, start, rows);
                request = new ProtocolRequest("search", "search_filegroups",
                                    filterParameters, ProtocolRequest.RequestPriority.PriorityNormal);
            }
            else if (_smartSearchInputData != null)
            {
                request = new ProtocolRequest("smart_search", "get_results",
                                    GetSmartSearchRequestBaseParameters(_smartSearchInputData, start, rows),
                                    ProtocolRequest.RequestPriority.PriorityNormal);
            }

            // Every fetch request will use an own protocol connection. 
            // We would have concurrency problems because, in one protocol request processing, 
            // we may fetch a thumbnail from a second connection

            _connection = _kernel.Get<ProtocolConnection>();
            // The callback captures start, rows and currentRows so the reply is handled for the
            // page that was asked for; the timeout is in milliseconds, 5 * 60 * 1000 = 300000.
            _connection.QueueRequest(request,
                response => OnGetSearchResults(response, start, rows, currentRows),
                OnError, timeout: 5 * 60 * 1000); /* 5 minute */
        }
        
        public void Cancel()
        {
            // Before the first fetch there is no connection, so Cancel does nothing.
            if(_connection == null)
                return;

            _connection.Cancel();
        }

        private RawSolrResponse ParseRawSolrResponse(string raw)
        {
            // The text is base64-decoded and read as UTF-8 before parsing; only a JsonException
            // from the parse is turned into null.
            dynamic decodedResponse = Encoding.UTF8.GetString(Convert.FromBase64String(raw));
            RawSolrResponse result;
            try
            {
                result = JsonConvert.DeserializeObject<RawSolrResponse>(decodedResponse);
            }
            catch (JsonException)
            {
                return null;
            }
            return result;
        }

        private string Query
        {
            get
            {
                // This text is set as SearchString on each result item.
                if (_searchInputData != null)
                {
                    return _searchInputData.Query;
                }

                if (_smartSearchInputData != null)
                {
                    return _smartSearchInputData.Query;
                }

                return null;
            }
        }

        private void OnGetSearchResults(ProtocolResponse response, 
            int start, int rows, int currentRows)
        {
            // and store the Filegroup in a filegroup item.
            dynamic solrResponse = ParseRawSolrResponse(response.Parameter["raw"]);
            // Null means the JSON could not be parsed; the error is reported as a LocalException
            // with a localized message, and no rows are raised.
            if (solrResponse == null)
            {
                OnFetchError(new FetchErrorEventArgs(ProtocolConnection.ProtocolConnectionError.LocalException
                    , Strings.SearchPageViewModel_AddFilegroupResults_JsonErrorMessage, response));
                return;
            }
            
            IList<IDataGridItem> collection = new List<IDataGridItem>();
            foreach (var doc in solrResponse.Response.Docs)
            {
                Filegroup filegroup = Filegroup.FromRawResponse(doc);
                var filegroupItem = new SearchFilegroupDataGridItem(filegroup) { SearchString = Query };
                collection.Add(filegroupItem);
            }
            // More rows remain when the rows already shown plus this page are fewer than MaxCount:
            // with currentRows 50, 25 documents and MaxCount 100, 75 < 100 gives true, while with
            // MaxCount 75 it gives false.
            var args = new FetchedResultsEventArgs(collection, currentRows + collection.Count < solrResponse.Response.MaxCount, start, rows,
               response);

            OnFetchedResults(args);
        }

        /// <summary>
        /// Passes protocol failures through unchanged as FetchError events.
        /// </summary>
        private void OnError(ProtocolConnection.ProtocolConnectionError error, string message, ProtocolResponse response)
        {
            OnFetchError(new FetchErrorEventArgs(error, message, response));
        }
    }
}
