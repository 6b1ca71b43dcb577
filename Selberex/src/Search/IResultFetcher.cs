namespace Selberex.Search
{
    public delegate void FetchedResultsHandler(object sender, FetchedResultsEventArgs args);

    public delegate void FetchErrorHandler(object sender, FetchErrorEventArgs args);

    /// <summary>
    /// Fetches result pages from the daemon and reports each page, or the failure, by event.
    /// </summary>
    public interface IResultFetcher
    {
        event FetchedResultsHandler FetchedResults;
        event FetchErrorHandler FetchError;
        void OnFetchedResults(FetchedResultsEventArgs args);
        void OnFetchError(FetchErrorEventArgs args);
        /// <summary>
        /// currentRows is the number of rows already shown; it tells whether more pages remain.
        /// </summary>
        void FetchResults(int start, int rows, int currentRows);
        void Cancel();
    }
}
