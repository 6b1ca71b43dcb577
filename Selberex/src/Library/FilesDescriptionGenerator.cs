/*
 * Builds a single comma-separated description of a set of library files. HandleSpecialFiles counts
 * NFO and playlist files first and removes them from a private working copy. HandleNormalFiles
 * then groups the remaining files by media type. Each group becomes one part made of a count, a
 * localized type word and its distinct extensions. Every part is stored under a SortOrder key, and
 * Generate joins the parts that exist in enum order. Generate relies on the special files being
 * handled before the normal ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Selberex.Models;
using Selberex.Resources;

namespace Selberex.Library
{
    /// <summary>
    /// Class for generating a descriptive text about the files.
    /// </summary>
    public class FilesDescriptionGenerator
    {
        /// <summary>
        /// Working copy of the input. HandleSpecialFiles removes NFO and playlist entries from it,
        /// so HandleNormalFiles sees only the remaining files.
        /// </summary>
        private readonly IList<LibraryFile> _files;
        /// <summary>
        /// Holds at most one text per SortOrder. Generate reads the entries back in enum order, so
        /// the order in which they are added does not matter.
        /// </summary>
        private readonly IDictionary<SortOrder, string> _parts = new Dictionary<SortOrder, string>();

        /// <summary>
        /// What order to generate the text from.
        /// </summary>
        private enum SortOrder
        {
            /// <summary>
            /// Declaration order is the output order, because Enum.GetValues returns the values
            /// sorted by their underlying value.
            /// </summary>
            Video,
            Audio,
            Image,
            NFO,
            Playlist,
            Other
        }

        /// <summary>
        /// Initializes the class.
        /// </summary>
        /// <param name="files">Files to generate the description of.</param>
        public FilesDescriptionGenerator(IEnumerable<LibraryFile> files)
        {
            // Copies the input into a new list, so later removals leave the caller's sequence
            // untouched.
            _files = new List<LibraryFile>(files);
        }

        /// <summary>
        /// Generates the description
        /// </summary>
        /// <returns>Descriptive string</returns>
        public string Generate()
        {
            // This must run first; otherwise NFO and playlist files would also be counted in their
            // media-type group.
            HandleSpecialFiles();
            HandleNormalFiles();

            var shown = new List<string>();
            foreach (SortOrder order in Enum.GetValues(typeof (SortOrder)))
            {
                if (_parts.ContainsKey(order))
                {
                    shown.Add(_parts[order]);
                }
            }

            // Two present parts give "<video part>, <NFO part>". With no files at all the result
            // is an empty string.
            return String.Join(", ", shown);
        }

        /// <summary>
        /// Handles the NFO and playlists
        /// </summary>
        private void HandleSpecialFiles()
        {
            // A file that carries both properties is counted in both the NFO part and the playlist
            // part.
            var nfos = _files.Where(x => x.Properties.Contains(Property.NFO)).ToList();
            var playlists = _files.Where(x => x.Properties.Contains(Property.Playlist)).ToList();

            int nfoAmount = nfos.Count();
            if (nfoAmount > 0)
            {
                // The singular word is used only for exactly one file; any larger count takes the
                // plural.
                _parts.Add(SortOrder.NFO, String.Format("{0} {1}", nfoAmount, (nfoAmount == 1) ? Strings.LibraryFilesDescriptionGenerator_HandleSpecialFiles_NFO_File : Strings.LibraryFilesDescriptionGenerator_HandleSpecialFiles_NFO_Files));
            }

            int playlistAmount = playlists.Count();
            if (playlistAmount > 0)
            {
                _parts.Add(SortOrder.Playlist, String.Format("{0} {1}", playlistAmount, (playlistAmount == 1) ? Strings.LibraryFilesDescriptionGenerator_HandleSpecialFiles_Playlist  : Strings.LibraryFilesDescriptionGenerator_HandleSpecialFiles_Playlists));
            }

            foreach (var file in nfos)
            {
                _files.Remove(file);
            }

            foreach (var file in playlists)
            {
                // Removing an entry already taken out by the NFO loop just returns false, so files
                // on both lists cause no problem.
                _files.Remove(file);
            }
        }

        /// <summary>
        /// Handles the normal files.
        /// </summary>
        private void HandleNormalFiles()
        {
            // Each group becomes one part, keyed by the SortOrder that CombineFileDescriptions
            // derives from the group's type.
            var grouped = _files.GroupBy(files => files.Type);

            foreach (var pair in grouped)
            {
                _parts.Add(CombineFileDescriptions(pair.Key, pair.ToList()));
            }
        }

        /// <summary>
        /// Converts a media type to its language dependant representation.
        /// </summary>
        /// <param name="type">Media type to convert to a string</param>
        /// <param name="plural">Wanted plural format of the media type</param>
        /// <returns>Localized type</returns>
        private string LocalizedMediaType(MediaType type, bool plural)
        {
            switch (type)
            {
                case MediaType.Video:
                    return (plural) ? Strings.LibraryFilesDescriptionGenerator_LocalizedMediaType_Video_Files : Strings.LibraryFilesDescriptionGenerator_LocalizedMediaType_Video_File;
                case MediaType.Audio:
                    return (plural) ? Strings.LibraryFilesDescriptionGenerator_LocalizedMediaType_Music_Files : Strings.LibraryFilesDescriptionGenerator_LocalizedMediaType_Music_File;
                case MediaType.Image:
                    return (plural) ? Strings.LibraryFilesDescriptionGenerator_LocalizedMediaType_Picture_Files : Strings.LibraryFilesDescriptionGenerator_LocalizedMediaType_Picture_File;
                case MediaType.Other:
                default:
                    return (plural) ? Strings.LibraryFilesDescriptionGenerator_LocalizedMediaType_Various_Files : Strings.LibraryFilesDescriptionGenerator_LocalizedMediaType_Various_File;
            }
        }

        /// <summary>
        /// Creates a description of a group of files.
        /// </summary>
        /// <param name="type">Media type of the files.</param>
        /// <param name="files">Files</param>
        /// <returns>Description text of the entire group.</returns>
        private KeyValuePair<SortOrder, string> CombineFileDescriptions(MediaType type, IList<LibraryFile> files)
        {
            var builder = new StringBuilder();

            builder.Append(files.Count());
            builder.Append(" ");
            // Uses the plural only for more than one file; a group from GroupBy always has at
            // least one file.
            builder.Append(LocalizedMediaType(type, (files.Count() > 1)));
            builder.Append(" (");

            // Path.GetExtension yields ".mkv", and Substring(1) drops the dot. Files without an
            // extension are skipped. Distinct compares case-sensitively, so "MKV" and "mkv" both
            // appear. For example, a.mkv, b.mkv and c.avi give "3 <plural video word> (mkv, avi)".
            IEnumerable<string> extensions = files.Select(file => Path.GetExtension(file.Filename)).Where(extension => !String.IsNullOrEmpty(extension)).Distinct().Select(extension => extension.Substring(1));
            builder.Append(String.Join(", ", extensions));

            builder.Append(")");

            // Any type other than Audio, Video or Image falls through to Other.
            var order = SortOrder.Other;
            switch (type)
            {
                case MediaType.Audio:
                    order = SortOrder.Audio;
                    break;
                case MediaType.Video:
                    order = SortOrder.Video;
                    break;
                case MediaType.Image:
                    order = SortOrder.Image;
                    break;
            }

            return new KeyValuePair<SortOrder, string>(order, builder.ToString());
        }
    }
}
