/*
 * Splits Text into plain and bold runs, bolding case-insensitive matches of the whole Highlighted
 * phrase and then of each of its words longer than one character. Ranges that overlap or touch a
 * range already kept are dropped, so earlier ranges such as the whole phrase win.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;

namespace Selberex.Util
{
    public class InlinesGenerator
    {
        public InlinesGenerator(string text, string highlighted)
        {
            Text = text;
            Highlighted = highlighted;
        }

        public string Text { get; set; }
        public string Highlighted { get; set; }
        
        public IList<Inline> Generate()
        {
            var ranges = new List<Range>();

            // Example: Text "Star Wars" with Highlighted "wars star". The phrase is absent, "wars"
            // gives 5/4, "star" gives 0/4, and the output is an empty run, Bold "Star", a " " run
            // and Bold "Wars".
            ranges = Add(ranges, GenerateBoldRange(Text, Highlighted));

            foreach (var s in Highlighted.Split(' '))
            {
                if (s.Length > 1)
                    ranges = Add(ranges, GenerateBoldRange(Text, s));
            }

            if (ranges.Count == 0)
            {
                // no ranges to make bold
                return new List<Inline>{
                    new Run(Text)
                };
            }

            ranges.Sort((r1, r2) => r1.Pos.CompareTo(r2.Pos));

            var inlines = new List<Inline>();
            var pos = 0;

            foreach (var range in ranges)
            {
                // The first run is empty when a range starts at 0.
                inlines.Add(new Run(Text.Substring(pos, range.Pos - pos)));
                inlines.Add(new Bold(new Run(Text.Substring(range.Pos, range.Len))));

                pos = range.Pos + range.Len;
            }

            if (pos < Text.Length)
                inlines.Add(new Run(Text.Substring(pos)));

            return inlines;
        }

        private List<Range> Add(List<Range> list, IEnumerable<Range> ranges)
        {
            foreach (var range in ranges)
            {
                list = Add(list, range);
            }

            return list;
        }

        private List<Range> Add(List<Range> list, Range addingRange)
        {
            foreach (var range in list)
            {
                // Touching counts as overlap: with 0/4 already kept, adding 4/3 is rejected
                // because 0+4 >= 4.
                if (range.Pos + range.Len >= addingRange.Pos &&
                    range.Pos <= addingRange.Pos + addingRange.Len)
                {
                    // overlaps
                    return list;
                }
            }

            list.Add(addingRange);

            return list;
        }

        private IEnumerable<Range> GenerateBoldRange(string text, string needle)
        {
            var list = new List<Range>();
            var pos = 0;

            if (string.IsNullOrEmpty(needle))
                return list;

            while (pos < text.Length)
            {
                // Searching resumes after each match, so matches never overlap; "aaa" searched for
                // "aa" gives only 0/2.
                var index = text.IndexOf(needle, pos, StringComparison.InvariantCultureIgnoreCase);

                if (index == -1)
                    break;

                list.Add(new Range(index, needle.Length));

                pos = index + needle.Length;
            }

            return list;
        }
    }

    /// <summary>
    /// Pos is the start index in Text and Len is the number of characters; ToString gives
    /// "Pos/Len", such as "5/4".
    /// </summary>
    internal struct Range
    {
        public int Len;
        public int Pos;

        public Range(int pos, int len)
        {
            Pos = pos;
            Len = len;
        }

        public override string ToString()
        {
            return string.Format("{0}/{1}", Pos, Len);
        }
    }
}
