/*
 * A bindable record of one downloaded library item. Each property setter stores its value and
 * raises PropertyChanged with that property's name, so bound views refresh. FromResult builds an
 * entry from an indexable dynamic row by field name and turns the type text into a MediaType
 * through MediaTypeHelper. It leaves Files unset, so Files stays null until a caller assigns it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Selberex.Models
{
	public class LibraryEntry : INotifyPropertyChanged
	{
		private DateTime _downloadFinishedTime;

		private string _downloadSource;

		private string _downloadSourceId;
		private IList<LibraryFile> _files;

		private int _id;

		private string _relativeFolder;

		private long _size;

		private string _title;

		private MediaType _type;

		public int Id
		{
			get { return _id; }

			set
			{
				_id = value;
				OnPropertyChanged("Id");
			}
		}

		public string Title
		{
			get { return _title; }

			set
			{
				_title = value;
				OnPropertyChanged("Title");
			}
		}

		public string RelativeFolder
		{
			get { return _relativeFolder; }

			set
			{
				_relativeFolder = value;
				OnPropertyChanged("RelativeFolder");
			}
		}

		public DateTime DownloadFinishedTime
		{
			get { return _downloadFinishedTime; }

			set
			{
				_downloadFinishedTime = value;
				OnPropertyChanged("DownloadFinishedTime");
			}
		}

		public string DownloadSource
		{
			get { return _downloadSource; }

			set
			{
				_downloadSource = value;
				OnPropertyChanged("DownloadSource");
			}
		}

		public string DownloadSourceId
		{
			get { return _downloadSourceId; }

			set
			{
				_downloadSourceId = value;
				OnPropertyChanged("DownloadSourceId");
			}
		}

		public long Size
		{
			get { return _size; }

			set
			{
				_size = value;
				OnPropertyChanged("Size");
			}
		}

		public MediaType Type
		{
			get { return _type; }

			set
			{
				_type = value;
				OnPropertyChanged("Type");
			}
		}

		public IList<LibraryFile> Files
		{
			get { return _files; }

			set
			{
				_files = value;
				OnPropertyChanged("Files");
			}
		}

		/// <summary>
		/// Each indexed value is converted to its property's type by runtime binding, so a value of
		/// the wrong type fails with an exception here, not at compile time.
		/// </summary>
		public static LibraryEntry FromResult(dynamic result)
		{
			var entry = new LibraryEntry();

			entry.Id = result["id"];
			entry.Title = result["title"];
			entry.RelativeFolder = result["relative_folder"];
			entry.DownloadFinishedTime = result["download_finished_time"];
			entry.DownloadSource = result["download_source"];
			entry.DownloadSourceId = result["download_source_id"];
			entry.Size = result["size"];
			// The string cast gives the argument a static type, so the helper call binds at
			// compile time instead of being dispatched dynamically.
			entry.Type = MediaTypeHelper.TypeFromString((string)result["type"]);

			return entry;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The names passed in must match the property names exactly, or views bound to that
		/// property will not refresh.
		/// </summary>
		private void OnPropertyChanged(string propertyName)
		{
			// Copying the handler to a local keeps a subscriber removed between the null check and
			// the call from causing a null dereference.
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
