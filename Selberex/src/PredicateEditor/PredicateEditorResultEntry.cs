/*
 * Holds one row produced by the predicate editor (predicate name, equality operator and comparison
 * value) and converts lists of rows to and from JSON. Serialize maps each row to a
 * UISerializationEntry, writes the operator as its enum name and lets Json.NET emit an array.
 * Deserialize reverses this and turns the operator text back into the enum.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Selberex.PredicateEditor
{
    public class PredicateEditorResultEntry
    {
        public string PredicateName { get; set; }
        public Predicate.Eq EqualityOperation { get; set; }
        public string Result { get; set; }

        public override string ToString()
        {
            return string.Format("PredicateName: {0}, EqualityOperation: {1}, Result: {2}", PredicateName,
                EqualityOperation, Result);
        }

        public static string Serialize(IEnumerable<PredicateEditorResultEntry> results)
        {
            // Select is deferred, so results is only enumerated once SerializeObject walks the
            // sequence.
            var serializable = results.Select(predicateEditorResultEntry => new Search.DefaultSearchPredicates.UISerializationEntry(predicateEditorResultEntry.PredicateName,
                predicateEditorResultEntry.EqualityOperation.ToString(), predicateEditorResultEntry.Result));
            return JsonConvert.SerializeObject(serializable);
        }

        public static IEnumerable<PredicateEditorResultEntry> Deserialize(string serialization)
        {
            // Null or empty input gives an empty list instead of a parse error.
            if (string.IsNullOrEmpty(serialization))
            {
                return new List<PredicateEditorResultEntry>();
            }

            var serializable =
                JsonConvert.DeserializeObject<IEnumerable<Search.DefaultSearchPredicates.UISerializationEntry>>(
                    serialization);

            var results = new List<PredicateEditorResultEntry>();

            foreach (var entry in serializable)
            {
                var dest = new PredicateEditorResultEntry
                {
                    PredicateName = entry.PredicateName,
                    Result = entry.Result,
                };

                Predicate.Eq eq;
                // Parsing ignores case, and Enum.TryParse also accepts a numeric string. An entry
                // whose operator text does not parse is dropped without notice, and the rest still
                // load.
                if (Predicate.Eq.TryParse(entry.Equality, true, out eq))
                {
                    dest.EqualityOperation = eq;
                    results.Add(dest);
                }
            }

            return results;
        }
    }
}
