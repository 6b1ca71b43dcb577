/*
 * Bundles the details for creating a smart search into one object: its name, query, media type,
 * language, a list of predicate dictionaries and a hint string for the UI. Every value is given
 * once in the constructor, and all properties stay settable afterwards.
 */
using System.Collections.Generic;
using Selberex.Models;

namespace Selberex.Messages
{
    public class CreateSmartSearchMessage
    {
        public CreateSmartSearchMessage(string name, string query, Filegroup.MediaTypeEnum mediaType, string language, IList<IDictionary<string, object>> searchPredicates, string searchPredicatesUIHints)
        {
            Name = name;
            Query = query;
            MediaType = mediaType;
            Language = language;
            SearchPredicates = searchPredicates;
            // The constructor's searchPredicatesUIHints argument is stored under the shorter
            // property name UIHints.
            UIHints = searchPredicatesUIHints;
        }

        public string Name { get; set; }
        public string Query { get; set; }
        public Filegroup.MediaTypeEnum MediaType { get; set; }
        public string Language { get; set; }
        public IList<IDictionary<string, object>> SearchPredicates { get; set; }

        public string UIHints { get; set; }
    }
}
