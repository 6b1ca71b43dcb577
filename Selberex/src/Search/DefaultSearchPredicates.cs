/*
 * Defines the search criteria offered in the predicate editor and converts the user's filled-in
 * entries into plain string-keyed dictionaries that describe search predicates. The Predicates
 * property builds the localized criteria on each read, and the option criteria carry enum member
 * names as their choice values. SearchPredicatesFromPredicateResults walks the editor results and
 * dispatches on each entry's predicate name. Option entries are parsed back into the enums and
 * expanded by small builder methods, while free-text and date entries are mapped directly. The
 * output dictionaries have a "type" of "from", "to" or "match", a "key", and a value stored under
 * the key named by the type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selberex.PredicateEditor;
using Selberex.Util;

namespace Selberex.Search
{
    /// <summary>
    /// Has only static members and nested types, so it is used without creating an instance.
    /// </summary>
    class DefaultSearchPredicates
    {
        /// <summary>
        /// Member names are the option values shown in the language menu, and ParseLanguageOptions
        /// maps each one to a two-letter code. The menu lists Spanish before French, but values are
        /// matched by name, so the declaration order here does not matter.
        /// </summary>
        public enum LanguageOptions
        {
            German,
            English,
            French,
            Spanish
        }

        /// <summary>
        /// Any has no case in ParseSizeOptions and falls to its default branch, so choosing it adds
        /// no size restriction at all.
        /// </summary>
        public enum SizeOptions
        {
            Any,
            Option50To500,
            Option500To1500,
            OptionMore1500
        }

        /// <summary>
        /// ParseUploadedOptions turns these into day counts: Month is 31, Week is 7 and Day is 1.
        /// </summary>
        public enum UploadedOptions
        {
            Month,
            Week,
            Day
        }

        /// <summary>
        /// Each Name string here must equal one that SearchPredicatesFromPredicateResults tests
        /// for. If a name is renamed on only one side, that criterion's entries are silently
        /// dropped. DefaultDate is also taken from DateTime.Now on every read.
        /// </summary>
        public static IList<Predicate> Predicates
        {
            get
            {
                // do it this way becaue a static list would be built with the current language
                // then on language change, the objects inside the list would still have the old language
                // by doing it every time we access the list, the languagse will always be right
                return new List<Predicate>
                           {
                               new OptionPredicate
                                   {
                                       // The parsers read an entry's Result with Enum.TryParse, so
                                       // each ChooseOption's second argument is the enum member
                                       // name that must come back when the option is picked.
                                       DisplayNameProperty = "LocalizedName",
                                       EqualityOperations = Predicate.Eq.Is,
                                       LocalizedName = Resources.Strings.DefaultSearchPredicates_Predicates_Size,
                                       Name = "size",
                                       Options =
                                           new List<ChooseOption>
                                               {
                                                   new ChooseOption(
                                                       Resources.Strings.DefaultSearchPredicates_Predicates_any,
                                                       SizeOptions.Any.ToString()),
                                                   new ChooseOption(
                                                       Resources.Strings.
                                                           DefaultSearchPredicates_Predicates_between_50_MB_and_500_MB,
                                                       SizeOptions.Option50To500.ToString()),
                                                   new ChooseOption(
                                                       Resources.Strings.
                                                           DefaultSearchPredicates_Predicates_between_500_MB_and_1500_MB,
                                                       SizeOptions.Option500To1500.ToString()),
                                                   new ChooseOption(
                                                       Resources.Strings.
                                                           DefaultSearchPredicates_Predicates_more_than_1500_MB ,
                                                       SizeOptions.OptionMore1500.ToString()
                                                       )
                                               }
                                   },
                               new OptionPredicate
                                   {
                                       DisplayNameProperty = "LocalizedName",
                                       EqualityOperations = Predicate.Eq.Is,
                                       LocalizedName = Resources.Strings.DefaultSearchPredicates_Predicates_Uploaded,
                                       Name = "uploaded",
                                       Options =
                                           new List<ChooseOption>
                                               {
                                                   new ChooseOption(
                                                       Resources.Strings.DefaultSearchPredicates_Predicates_the_last_month,
                                                       UploadedOptions.Month.ToString()),
                                                   new ChooseOption(
                                                       Resources.Strings.DefaultSearchPredicates_Predicates_the_last_week,
                                                       UploadedOptions.Week.ToString()),
                                                   new ChooseOption(
                                                       Resources.Strings.DefaultSearchPredicates_Predicates_the_last_day,
                                                       UploadedOptions.Day.ToString())
                                               }
                                   },
                               new DatePredicate
                                   {
                                       EqualityOperations = Predicate.Eq.Before | Predicate.Eq.After,
                                       LocalizedName =
                                           Resources.Strings.DefaultSearchPredicates_Predicates_Upload_date,
                                       Name = "uploaddate",
                                       DefaultDate = DateTime.Now
                                   },
                               new TextPredicate
                                   {
                                       EqualityOperations = Predicate.Eq.Less | Predicate.Eq.Greater,
                                       LocalizedName =
                                           Resources.Strings.DefaultSearchPredicates_Predicates_Size_in_MB,
                                       Name = "size_mb"
                                   },
                               new TextPredicate
                                   {
                                       EqualityOperations = Predicate.Eq.Less | Predicate.Eq.Greater,
                                       LocalizedName =
                                           Resources.Strings.DefaultSearchPredicates_Predicates_Size_in_GB,
                                       Name = "size_gb"
                                   },
                               new TextPredicate
                                   {
                                       EqualityOperations =
                                           Predicate.Eq.Is | Predicate.Eq.Contains | Predicate.Eq.Begins |
                                           Predicate.Eq.Ends,
                                       LocalizedName = Resources.Strings.DefaultSearchPredicates_Predicates_Author,
                                       Name = "author"
                                   },
                               new TextPredicate
                                   {
                                       EqualityOperations =
                                           Predicate.Eq.Is | Predicate.Eq.Contains | Predicate.Eq.Begins |
                                           Predicate.Eq.Ends,
                                       LocalizedName =
                                           Resources.Strings.DefaultSearchPredicates_Predicates_Newsgroup,
                                       Name = "newsgroup"
                                   },
                               new OptionPredicate
                                   {
                                       DisplayNameProperty = "LocalizedName",
                                       EqualityOperations = Predicate.Eq.Is,
                                       LocalizedName = Resources.Strings.DefaultSearchPredicates_Predicates_Language,
                                       Name = "language",
                                       Options =
                                           new List<ChooseOption>
                                               {
                                                   new ChooseOption(
                                                       Resources.Strings.DefaultSearchPredicates_Predicates_German,
                                                       LanguageOptions.German.ToString()),
                                                   new ChooseOption(
                                                       Resources.Strings.DefaultSearchPredicates_Predicates_English,
                                                       LanguageOptions.English.ToString()),
                                                   new ChooseOption(
                                                       Resources.Strings.DefaultSearchPredicates_Predicates_Spanish,
                                                       LanguageOptions.Spanish.ToString()),
                                                   new ChooseOption(
                                                       Resources.Strings.DefaultSearchPredicates_Predicates_French,
                                                       LanguageOptions.French.ToString())
                                               }
                                   }
                           };
            }
        }

        /// <summary>
        /// builds the size range entries, in KB, for a range given in MB
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        static IEnumerable<Dictionary<string, object>> SizeOption(int from, int? to)
        {
            // Example: from 50 and to 500 give two entries, {type "from", from 51200} and {type
            // "to", to 512000}, both with key "size_kb". A null upper bound yields only the first
            // entry.
            var ret = new List<Dictionary<string, object>>();

            var a = new Dictionary<string, object>
                        {
                            {"type", "from"},
                            {"from", from*1024},
                            {"key", "size_kb"}
                        };
            // The lower bound is added unconditionally, so every size choice that reaches this
            // method has a start.
            ret.Add(a);

            // With no upper bound, as for OptionMore1500, the range is open-ended above 1500 MB.
            if (to.HasValue)
            {
                var b = new Dictionary<string, object>();
                b.Add("type", "to");
                b.Add("to", to*1024);
                b.Add("key", "size_kb");
                ret.Add(b);
            }

            return ret;
        }

        /// <summary>
        /// builds the entry for uploads of the last given number of days
        /// </summary>
        /// <param name="days"></param>
        /// <returns></returns>
        static Dictionary<string, object> UploadedOption(int days)
        {            
            // Sets a lower bound on "date", the same key that the "uploaddate" criterion writes.
            // Example: 7 days gives now minus seven days, formatted by Time.ISO8601Date.
            return new Dictionary<string, object>
                        {
                            {"type", "from"},
                            {"from", Time.ISO8601Date(DateTime.Now - TimeSpan.FromDays(days))},
                            {"key", "date"}
                        };
        }

        static Dictionary<string, object> LanguageResult(string language)
        {
            // Builds an exact match on the "language" key. The value is the code chosen in
            // ParseLanguageOptions.
            return new Dictionary<string, object>
                        {
                            { "type", "match"},
                            { "key", "language"},
                            { "match", language }
                        };
        }

        /// <summary>
        /// returns a list of Dictionary(string, object) that are the result of serializing
        /// the search predicates specified by the user to EngineData SearchPredicates
        /// </summary>
        /// <param name="results"></param>
        /// <returns></returns>
        public static IList<IDictionary<string, object>> SearchPredicatesFromPredicateResults(IEnumerable<PredicateEditorResultEntry> results)
        {
            // Entries are appended in input order. A size option can contribute two dictionaries,
            // and a skipped entry contributes none.
            var ret = new List<IDictionary<string, object>>();
            // A null sequence yields an empty list instead of an exception.
            if (results == null)
                return new List<IDictionary<string, object>>();
                
            
            // An entry whose predicate name matches none of the branches below is ignored without
            // error.
            foreach (var entry in results)
            {
                if (entry.PredicateName == "size")
                    ParseSizeOptions(ret, entry);
                else if (entry.PredicateName == "uploaded")
                    ParseUploadedOptions(ret, entry);
                else if (entry.PredicateName == "language")
                    ParseLanguageOptions(ret, entry);
                else if (entry.PredicateName == "author" || entry.PredicateName == "newsgroup")
                {
                    // matches
                    var x = new Dictionary<string, object>();
                    x["type"] = "match";
                    x["key"] = entry.PredicateName;                    
                    // MatchExpression throws for any operation other than Is, Contains, Begins or
                    // Ends. Such an exception leaves this loop and aborts the whole conversion,
                    // not just this entry.
                    x["match"] = MatchExpression(entry.Result, entry.EqualityOperation);
                    
                    ret.Add(x);
                }
                else if (entry.PredicateName == "uploaddate")
                {
                    // date range
                    var x = new Dictionary<string, object>();
                    // The same "date" key is used for both directions; the "type" decides whether
                    // the value is a lower or an upper bound.
                    x["key"] = "date";
                    
                    // The date text is passed through unparsed, so its format is whatever the
                    // editor produced.
                    var dateString = entry.Result;
                    // This is an exact comparison, so an operation holding both the Before and
                    // After flags matches neither branch. Such an entry falls through to continue
                    // and is dropped.
                    if (entry.EqualityOperation == Predicate.Eq.After)
                    {
                        x["type"] = "from";
                        x["from"] = dateString;
                    }
                    else if (entry.EqualityOperation == Predicate.Eq.Before)
                    {
                        x["type"] = "to";
                        x["to"] = dateString;
                    }
                    else
                        continue;
                    
                    ret.Add(x);
                }
                else if (entry.PredicateName == "size_mb" || entry.PredicateName == "size_gb")
                {
                    var x = new Dictionary<string, object>();
                    // Both size_mb and size_gb are converted to the same kilobyte key, so they
                    // combine with the size option ranges.
                    x["key"] = "size_kb";

                    long size;
                    // Non-numeric text, decimals such as "1.5", and empty text fail TryParse and
                    // drop the entry.
                    if (long.TryParse(entry.Result, out size))
                    {
                        // Example: "3" as size_mb becomes 3 × 1024 = 3072 KB. "2" as size_gb
                        // becomes 2 × 1048576 = 2097152 KB.
                        if (entry.PredicateName == "size_mb")
                            size *= 1024;
                        else if (entry.PredicateName == "size_gb")
                            size *= 1048576;

                        // Less becomes an upper bound ("to") and Greater becomes a lower bound
                        // ("from"). Any other operation hits continue, so the half-built
                        // dictionary is never added.
                        if (entry.EqualityOperation == Predicate.Eq.Less)
                        {
                            x["type"] = "to";
                            x["to"] = size;
                        }
                        else if (entry.EqualityOperation == Predicate.Eq.Greater)
                        {
                            x["type"] = "from";
                            x["from"] = size;
                        }
                        else
                            continue;
                            
                    
                        ret.Add(x);
                    }
                    else
                        continue; // skip it, couldnt be parsed
                }
            }

            // On non-null input the list holds only dictionaries that received a type. Entries
            // that reached continue were never added.
            return ret;
        }

        /// <summary>
        /// Adds nothing when the result does not parse. The parse ignores case, so "english" and
        /// "English" both succeed.
        /// </summary>
        private static void ParseLanguageOptions(List<IDictionary<string, object>> searchPredicates,
                                                 PredicateEditorResultEntry predicateEditorResultEntry)
        {
            LanguageOptions option;
            // Enum.TryParse also accepts numeric text. "1" parses as English, while an undefined
            // number such as "9" parses but matches no case, so nothing is added.
            if (!Enum.TryParse(predicateEditorResultEntry.Result, true, out option))
                return;

            switch (option)
            { 
                case LanguageOptions.German:
                    searchPredicates.Add(LanguageResult("de"));
                    break;
                case LanguageOptions.English:
                    searchPredicates.Add(LanguageResult("en"));
                    break;
                case LanguageOptions.Spanish:
                    searchPredicates.Add(LanguageResult("es"));
                    break;
                case LanguageOptions.French:
                    searchPredicates.Add(LanguageResult("fr"));
                    break;
            }
        }

        /// <summary>
        /// Follows the same parsing rules as ParseLanguageOptions. The day counts are relative to
        /// the moment of conversion, not to when the user made the choice.
        /// </summary>
        private static void ParseUploadedOptions(List<IDictionary<string, object>> searchPredicates,
                                     PredicateEditorResultEntry predicateEditorResultEntry)
        {
            UploadedOptions option;
            if (!Enum.TryParse(predicateEditorResultEntry.Result, true, out option))
                return;

            switch(option)
            {
                case UploadedOptions.Month:
                    // A month is fixed at 31 days regardless of the calendar month.
                    searchPredicates.Add(UploadedOption(31));
                    break;
                case UploadedOptions.Week:
                    searchPredicates.Add(UploadedOption(7));
                    break;
                case UploadedOptions.Day:
                    searchPredicates.Add(UploadedOption(1));
                    break;
            }
        }

        /// <summary>
        /// Follows the same case-insensitive parsing as the other option parsers. Each matched
        /// choice adds one or two dictionaries through SizeOption.
        /// </summary>
        private static void ParseSizeOptions(List<IDictionary<string, object>> searchPredicates, PredicateEditorResultEntry predicateEditorResultEntry)
        {
            SizeOptions option;
            if (!Enum.TryParse(predicateEditorResultEntry.Result, true, out option))
                return;

            switch (option)
            {
                // This choice adds two dictionaries: a lower bound of 51200 KB and an upper bound
                // of 512000 KB.
                case SizeOptions.Option50To500:
                    searchPredicates.AddRange(SizeOption(50, 500));
                    break;
                case SizeOptions.Option500To1500:
                    searchPredicates.AddRange(SizeOption(500, 1500));
                    break;
                // Passing null for the upper bound adds only the lower bound of 1536000 KB.
                case SizeOptions.OptionMore1500:
                    searchPredicates.AddRange(SizeOption(1500, null));
                    break;
                // This catches SizeOptions.Any and any undefined numeric value, so neither adds a
                // restriction.
                default:
                    return;
            }
        }

        /// <summary>
        /// Encodes the comparison as a pattern with "*" wildcards on the side that may vary.
        /// Example: "abc" with Contains gives "*abc*", with Begins gives "abc*", with Ends gives
        /// "*abc", and with Is gives plain "abc". The text itself is inserted unchanged.
        /// </summary>
        private static string MatchExpression(string text, Predicate.Eq equalityOperation)
        {
            switch(equalityOperation)
            {
                case Predicate.Eq.Contains:
                    return string.Format("*{0}*", text);
                case Predicate.Eq.Is:
                    return text;
                case Predicate.Eq.Ends:
                    return string.Format("*{0}", text);
                case Predicate.Eq.Begins:
                    return string.Format("{0}*", text);
                default:
                    // Only exact single-flag values reach the matching cases, so combined flags
                    // also end up here and throw.
                    throw new Exception("Invalid equalityOperation for MatchExpression");
            }
        }

        /// <summary>
        /// dumb class, because serializing the search predicates as a object[] is not
        /// possible without a custom serializer, in which i am too lazy
        /// </summary>
        public class UISerializationEntry
        {
            /// <summary>
            /// Stores the three strings as given. Equality is held as text rather than as a
            /// Predicate.Eq value.
            /// </summary>
            public UISerializationEntry(string predicateName, string equality, string result)
            {
                PredicateName = predicateName;
                Equality = equality;
                Result = result;
            }

            public string PredicateName { get; set; }
            public string Equality { get; set; }
            public string Result { get; set; }
        }
    }
}
