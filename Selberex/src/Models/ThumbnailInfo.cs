/*
 * Builds mini and orig image URI lists for one filegroup from dynamic response results, then
 * serves them by size and position. The constructor is private, so FromResponse is the only way to
 * create an instance, and both size keys are always present for Count and the indexer.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using ns;

namespace Selberex.Models
{
    public class ThumbnailInfo
    {

        public string FilegroupId { get; set; }
        /// <summary>
        /// Throws when index is outside 0 to Count(s) - 1.
        /// </summary>
        public Uri this[Size s, int index]
        {
            get
            {
                return _thumbnailUrls[s][index];
            }
        }
        private readonly IDictionary<Size, IList<Uri>> _thumbnailUrls;

        public int Count(Size s)
        {
            return _thumbnailUrls[s].Count;
        }

        private ThumbnailInfo(string filegroupId, IDictionary<Size, IList<Uri>> thumbnailUrls)
        {
            FilegroupId = filegroupId;
            _thumbnailUrls = thumbnailUrls;
        }

        public enum Size
        {
            Orig,
            Mini
        }


        /// <summary>
        /// Each result's base_url is joined to each value under mini and orig as base_url/value,
        /// and a pair that does not form a valid URI makes new Uri throw.
        /// </summary>
        public static ThumbnailInfo FromResponse(string filegroupId, IEnumerable<dynamic> results)
        {
            var thumbnailList = new List<Uri>();
            var origList = new List<Uri>();

            foreach (var result in results)
            {
                string base_url = result["base_url"];

                foreach (var image in result["mini"])
                {
                    thumbnailList.Add(new Uri(String.Format("{0}/{1}", base_url, image.Value)));
                }
                // The list holds entries from every result so far, so the final order spans all
                // results rather than being grouped per result.
                thumbnailList.Sort(delegate(Uri uri, Uri uri1) { return StringLogicalComparer.Compare(uri.ToString(), uri1.ToString()); });

                foreach (var image in result["orig"])
                {
                    origList.Add(new Uri(String.Format("{0}/{1}", base_url, image.Value)));
                }
                origList.Sort(delegate(Uri uri, Uri uri1) { return StringLogicalComparer.Compare(uri.ToString(), uri1.ToString()); });
            }

            return new ThumbnailInfo(filegroupId,
                                     new Dictionary<Size, IList<Uri>>
                                         {{Size.Mini, thumbnailList}, {Size.Orig, origList}});
        }
    }
}
