/*
 * Shapes used with Json.NET to read a search response: a header of integer values, plus a body
 * whose numFound, start and docs keys are bound to the properties below.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Selberex.Models
{
    class RawSolrResponse
    {
        /// <summary>
        /// This property has no JsonProperty, so it binds through Json.NET's own name matching, and
        /// every header value must convert to an int.
        /// </summary>
        public IDictionary<string, int> ResponseHeader { get; set; }

        [JsonProperty(PropertyName = "response")]
        public SolrResponse Response { get; set; }
    }

    class SolrResponse
    {
        [JsonProperty(PropertyName = "numFound")]
        public int MaxCount { get; set; }

        [JsonProperty(PropertyName = "start")]
        public int Start { get; set; }

        [JsonProperty(PropertyName = "docs")]
        public IList<IDictionary<string, JValue>> Docs { get; set; }
    }
}
