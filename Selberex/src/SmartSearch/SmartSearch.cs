using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Selberex.SmartSearch
{
  public class SmartSearch
  {
    public long Id { get; set; }
    public string Name { get; set; }
    public string Query { get; set; }
    public string Language { get; set; }
    public string MediaType { get; set; }
    /// <summary>
    /// Each entry is one search condition kept as a name-to-value map.
    /// </summary>
    public IList<IDictionary<string, object>> SearchPredicates { get; set; }
    public string UIHints { get; set; }

    /// <summary>
    /// Reads the smart_search/get reply, which has the keys add_or_replace sends. media_type,
    /// search_predicates and ui_hints are only sent when set, so they may be missing or null.
    /// </summary>
    public static SmartSearch FromRawResponse(IDictionary<string, dynamic> response)
    {
      var smartSearch = new SmartSearch
      {
        Id = response["id"],
        Name = response["name"],
        Query = response["query"],
        Language = response["language"],
      };

      if (response.ContainsKey("media_type"))
        smartSearch.MediaType = response["media_type"];

      if (response.ContainsKey("search_predicates") && response["search_predicates"] != null)
        smartSearch.SearchPredicates = ((JArray) response["search_predicates"]).ToObject<List<IDictionary<string, object>>>();

      if (response.ContainsKey("ui_hints"))
        smartSearch.UIHints = response["ui_hints"];

      return smartSearch;
    }
  }
}
