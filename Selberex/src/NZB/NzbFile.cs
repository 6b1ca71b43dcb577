/*
 * Holds one entry of an analyzed NZB: its subject, byte size and part number, plus a Selected flag
 * that raises PropertyChanged so bound views refresh. New entries start selected.
 */
using System.ComponentModel;
using Selberex.Util;

namespace Selberex.NZB
{
    /// <summary>
    /// Model that represents a part of an NZB file.
    /// </summary>
    public class NzbFile : INotifyPropertyChanged
    {
        private bool _selected;

        public NzbFile(string subject, long size, int number)
        {
            Subject = subject;
            Size = size;
            Number = number;
            // Every entry starts selected, so a dialog left untouched downloads all parts.
            Selected = true;
        }

        public string Subject { get; set; }
        public long Size { get; set; }
        public int Number { get; set; }

        public string ReadableSize
        {
            // Formatted again on every read, and no change event is raised for it when Size
            // changes.
            get { return Util.Size.FormatSize(Size); }
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                // Raised on every assignment, even when the value is unchanged.
                OnPropertyChanged("Selected");
            }
        }

        public object Inlines
        {
            get { return null; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string property)
        {
            // Copying the delegate first keeps a handler removed between the null check and the
            // call from causing a null dereference.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(property));
        }
    }
}
