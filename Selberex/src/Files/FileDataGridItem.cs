/*
 * Presents a Models.File as a data-grid row. Id, Subject, Size and Date are read live from the
 * wrapped file. ReadableSize and ReadableAge are formatted from those values. Every other member
 * returns a fixed placeholder: no media type, zero rating, no NFO, no password requirement and no
 * newsgroups.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using Selberex.Models;
using Selberex.Panes;
using Selberex.Util;
using Selberex.Views;

namespace Selberex.Files
{
    public class FileDataGridItem : IDataGridItem, IModelDataGridItem
    {
        /// <summary>
        /// The forwarding getters read this property on every call, so replacing it changes all of
        /// the row's values. A null file makes them throw.
        /// </summary>
        public Models.File File { get; set; }

        public FileDataGridItem(Models.File file)
        {
            File = file;
        }

        public Filegroup.MediaTypeEnum MediaType
        {
            get { return Filegroup.MediaTypeEnum.None; }
        }

        public virtual string ReadableSize
        {
            // Virtual so that derived rows can show a different size text. The base version
            // formats the wrapped file's byte count.
            get { return Util.Size.FormatSize(Size); }
        }

        public virtual string ReadableAge
        {
            // Gives relative text, such as "3 days", measured from the file's date to the current
            // time.
            get { return Time.DistanceOfTimeInWords(Date); }
        }

        public double SortableRating
        {
            get { return 0; }
        }

        public string Id
        {
            get { return File.Id; }
        }

        public Visibility Visibility
        {
            get { return Visibility.Visible; }
        }

        public string Subject
        {
            get { return File.Subject; }
        }

        public long Size
        {
            get { return File.Size; }
        }

        public DateTime Date
        {
            get { return File.Date; }
        }

        public string NfoFileId
        {
            get { return null; }
        }

        public int NeedsPassword
        {
            get { return 0; }
        }

        public float? Rating
        {
            get { return null; }
        }

        /// <summary>
        /// Null here means the base row supplies no rich text runs.
        /// </summary>
        public virtual IEnumerable<Inline> Inlines
        {
            get { return null; }
        }

        public string Newsgroups
        {
            get { return null; }
        }
    }
}
