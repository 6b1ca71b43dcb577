/*
 * Holds the metadata of one file group from an API and builds it from either of two response
 * shapes. FromResponse reads a dynamic object whose members are resolved at runtime, and it maps
 * the media type string through GetMediaTypeFromString. FromRawResponse reads a dictionary of JSON
 * values whose keys differ: size in kilobytes, a single newsgroup, and boolean media flags. In
 * that form several keys are optional, so their properties keep their defaults.
 */
namespace Selberex.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.CSharp.RuntimeBinder;
    using Newtonsoft.Json.Linq;

    public class Filegroup
    {
        public string Id { get; set; }

        public string Subject { get; set; }

        /// <summary>
        /// FromRawResponse stores bytes here by scaling size_kb, while FromResponse copies size
        /// unchanged.
        /// </summary>
        public long Size { get; set; }

        public DateTime Date { get; set; }

        public int PositiveRatings { get; set; }

        public int NegativeRatings { get; set; }

        public MediaTypeEnum MediaType { get; set; }

        public string Author { get; set; }

        public int Filecount { get; set; }

        public IList<string> Newsgroups { get; set; }

        public string NfoFileId { get; set; }

        /// <summary>
        /// Kept as the API's integer rather than a bool; it stays 0 when a raw response lacks the
        /// key.
        /// </summary>
        public int NeedsPassword { get; set; }

        public enum MediaTypeEnum
        {
            /// <summary>
            /// As the first member, None is the enum's default value, so a Filegroup with no
            /// recognised media type reports None.
            /// </summary>
            None,
            Video,
            Music
        }

        /// <summary>
        /// Converts the media type string from an API response to an enum.
        /// </summary>
        /// <param name="s">The media type string.</param>
        /// <returns>The media type.</returns>
        private static MediaTypeEnum GetMediaTypeFromString(string s)
        {
            // Matching is exact and case-sensitive, so "Music" or a null string falls to default
            // and yields None.
            switch (s)
            {
                case "music":
                    return MediaTypeEnum.Music;
                case "video":
                    return MediaTypeEnum.Video;
                default:
                    return MediaTypeEnum.None;
            }
        }

        /// <summary>
        /// Creates a new Filegroup from the API response.
        /// </summary>
        /// <param name="result">The dynamic object that was returned from the API.</param>
        /// <returns>The converted Filegroup.</returns>
        public static Filegroup FromResponse(dynamic result)
        {
            // Each conversion is bound at runtime, so a missing key or mismatched type only fails
            // when this runs.
            var filegroup = new Filegroup
                                {
                                    Subject = result["subject"],
                                    Size = result["size"],
                                    Date = result["date"],
                                    PositiveRatings = result["positive_ratings"],
                                    NegativeRatings = result["negative_ratings"],
                                    Id = result["id"],
                                    Author = result["author"],
                                    Filecount = result["filecount"],
                                    NfoFileId = result["nfo_file_id"],
                                    NeedsPassword = result["needs_password"]
                                };
            filegroup.Newsgroups = new List<string>();
            // The explicit JValue cast in foreach throws for any element that is not a plain JSON
            // value.
            foreach (JValue newsgroup in result["newsgroups"])
            {
                filegroup.Newsgroups.Add((string)newsgroup.Value);
            }

            JValue mediaType = result["media_type"];
            filegroup.MediaType = GetMediaTypeFromString((string)mediaType.Value);
            return filegroup;
        }

        /// <summary>
        /// Creates a new Filegroup from a raw response from the API.
        /// </summary>
        /// <param name="result">The raw response values, keyed by field name.</param>
        /// <returns>The converted Filegroup.</returns>
        public static Filegroup FromRawResponse(IDictionary<string, JValue> result)
        {
            var filegroup = new Filegroup
                                {
                                    Subject = result["subject"].ToString(),
                                    Size = result["size_kb"].Value<long>() * 1024,
                                    Date = DateTime.Parse(result["date"].ToString()),
                                    Id = result["id"].Value<string>(),
                                    Author = result["author"].ToString(),
                                    Filecount = result["filecount"].Value<int>(),
                                    Newsgroups = new List<string> { result["newsgroup"].ToString() }
                                };
            if (result.ContainsKey("nfo_file_id"))
            {
                filegroup.NfoFileId = result["nfo_file_id"].ToString();
                // "0" is turned into null, so both an absent key and zero mean there is no NFO
                // file.
                if (filegroup.NfoFileId == "0")
                {
                    filegroup.NfoFileId = null;
                }
            }

            // When this key or either ratings key is absent, the property keeps its default of 0.
            if (result.ContainsKey("needs_password"))
            {
                filegroup.NeedsPassword = result["needs_password"].Value<int>();
            }

            if (result.ContainsKey("positive_ratings"))
            {
                filegroup.PositiveRatings = result["positive_ratings"].Value<int>();
            }

            if (result.ContainsKey("negative_ratings"))
            {
                filegroup.NegativeRatings = result["negative_ratings"].Value<int>();
            }

            // The order matters: if both flags are true, the later music check wins. If neither is
            // set, MediaType stays None.
            if (result.ContainsKey("is_video") && result["is_video"].Value<bool>())
            {
                filegroup.MediaType = MediaTypeEnum.Video;
            }

            if (result.ContainsKey("is_music") && result["is_music"].Value<bool>())
            {
                filegroup.MediaType = MediaTypeEnum.Music;
            }

            return filegroup;
        }
    }
}
