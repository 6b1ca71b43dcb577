/*
 * Describes an image by title, id and size; ImagePath is rebuilt on each read by appending
 * image?file_id= and the id to the backend base URL from Preferences.
 */
using System;
using Selberex.Preferences;

namespace Selberex.Panes
{
    public class ThumbnailImage
    {
        public ThumbnailImage(string title, string id, long size)
        {
            Title = title;
            Id = id;
            Size = size;
        }

        public string Title { get; set; }
        public string Id { get; set; }

        public Uri ImagePath
        {
            get { return new Uri(string.Format("{0}image?file_id={1}", Preferences.Preferences.Instance.BackendBaseUrl, Id)); }
        }

        public long Size { get; set; }
    }
}
