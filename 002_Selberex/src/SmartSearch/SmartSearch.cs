using System.Collections.Generic;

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
  }
}
