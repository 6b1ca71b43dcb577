/*
 * Wraps one search query string in a message object whose value can still be changed after
 * construction.
 */
namespace Selberex.Messages
{
    class SearchQueryMessage
    {
        public SearchQueryMessage(string query)
        {
            this.SearchQuery = query;
        }

        public string SearchQuery { get; set; }
    }
}
