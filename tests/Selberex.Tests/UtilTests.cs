/*
 * Tests two helpers. ExceptionCache is a shared singleton that counts repeated catches of the same
 * exception. DefaultSearchPredicates turns predicate editor entries into the key/type dictionaries
 * used for a daemon search.
 */
using System;
using System.Collections.Generic;
using Selberex.PredicateEditor;
using Selberex.Search;
using Selberex.Util;
using Xunit;

namespace Selberex.Tests
{
    public class UtilTests
    {
        /// <summary>
        /// Returns the exception the action throws, or null if it completes, so the cache receives
        /// a genuinely thrown exception with its stack trace.
        /// </summary>
        private static Exception Caught(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                return e;
            }
            return null;
        }

        private static void Fail()
        {
            throw new InvalidOperationException("first");
        }

        /// <summary>
        /// This has the same type as Fail's exception but a different message and throw site, so
        /// the cache must treat it as a different exception.
        /// </summary>
        private static void FailElsewhere()
        {
            throw new InvalidOperationException("second");
        }

        [Fact]
        public void ExceptionCacheGroupsAnExceptionWithItsRepeatsOnly()
        {
            // ExceptionCache.Instance is shared across tests, so these counts assume no other test
            // adds exceptions from Fail or FailElsewhere.
            var first = ExceptionCache.Instance.Add(Caught(Fail));
            var repeat = ExceptionCache.Instance.Add(Caught(Fail));
            var other = ExceptionCache.Instance.Add(Caught(FailElsewhere));

            // The second throw from Fail returns the same entry with CatchCount 2, while
            // FailElsewhere starts its own entry at 1.
            Assert.Same(first, repeat);
            Assert.Equal(2, first.CatchCount);
            Assert.NotSame(first, other);
            Assert.Equal(1, other.CatchCount);
        }

        [Fact]
        public void EditorResultsBecomeDaemonSearchPredicates()
        {
            var date = Time.ISO8601Date(new DateTime(2024, 5, 1));
            var results = new List<PredicateEditorResultEntry>
                              {
                                  new PredicateEditorResultEntry {PredicateName = "size", EqualityOperation = Predicate.Eq.Is, Result = "Option50To500"},
                                  new PredicateEditorResultEntry {PredicateName = "uploaddate", EqualityOperation = Predicate.Eq.After, Result = date},
                                  new PredicateEditorResultEntry {PredicateName = "language", EqualityOperation = Predicate.Eq.Is, Result = "German"},
                              };

            // Three entries give four predicates because the size range option expands into a
            // lower bound and an upper bound.
            var predicates = DefaultSearchPredicates.SearchPredicatesFromPredicateResults(results);

            Assert.Equal(4, predicates.Count);
            // Option50To500 becomes from 50*1024 = 51200 and to 500*1024 = 512000 on the size_kb
            // key, so the option's numbers are scaled by 1024.
            Assert.Equal(new Dictionary<string, object> {{"type", "from"}, {"from", 50 * 1024}, {"key", "size_kb"}}, predicates[0]);
            Assert.Equal(new Dictionary<string, object> {{"type", "to"}, {"to", 500 * 1024}, {"key", "size_kb"}}, predicates[1]);
            // The After entry becomes a from bound on the date key and keeps the ISO 8601 string
            // unchanged. The language name German is sent as the code de.
            Assert.Equal(new Dictionary<string, object> {{"key", "date"}, {"type", "from"}, {"from", date}}, predicates[2]);
            Assert.Equal(new Dictionary<string, object> {{"type", "match"}, {"key", "language"}, {"match", "de"}}, predicates[3]);
        }
    }
}
