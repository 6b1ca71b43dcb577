using System.Collections.Generic;

namespace Selberex.Search
{
    /// <summary>
    /// What a plain filegroup search sends. A MediaType of null or "unknown" searches every type.
    /// </summary>
    public class SearchInputData
    {
        public SearchInputData(IList<IDictionary<string, object>> searchPredicates, string query, string language,
            string mediaType)
        {
            SearchPredicates = searchPredicates;
            Query = query;
            Language = language;
            MediaType = mediaType;
        }

        public IList<IDictionary<string, object>> SearchPredicates { get; set; }
        public string Query { get; set; }
        public string Language { get; set; }
        public string MediaType { get; set; }
    }

    /// <summary>
    /// A saved search is fetched by its id; Query only marks the matches in the results.
    /// </summary>
    public class SmartSearchInputData
    {
        public SmartSearchInputData(int smartSearchId, string query)
        {
            SmartSearchId = smartSearchId;
            Query = query;
        }

        public int SmartSearchId { get; set; }
        public string Query { get; set; }
    }
}
