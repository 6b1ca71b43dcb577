using System.ComponentModel;

namespace Selberex.Models
{
	/// <summary>
	/// One entry of the daemon's download queue. The queue keeps one instance per Id and copies
	/// each new poll onto it, so two instances with the same Id are equal.
	/// </summary>
	public class Download : INotifyPropertyChanged
	{
		/// <summary>
		/// The numeric values are the daemon's codes.
		/// </summary>
		public enum RunState
		{
			Queued,
			Running,
			Paused,
			Finished
		}

		/// <summary>
		/// The steps in the order a download goes through them.
		/// </summary>
		public enum State
		{
			ResolveMessageIds,
			ResolveFiles,
			Download,
			PostProcess
		}

		public enum PostProcessingState
		{
			None,
			Repair,
			Extract
		}

		private long _id;
		private string _name;
		private RunState _runStatus;
		private State _status;
		private PostProcessingState _postProcessingStatus;
		private bool _priority;
		private bool _isInTemp;
		private long _totalSizeBytes;
		private long _transferredSizeBytes;
		private long _speedBytesPerSecond;
		private double _repairProgress;
		private double _extractProgress;
		private string _downloadDirectory;
		private string _downloadSource;
		private string _downloadSourceId;
		private DownloadError _error;

		public long Id
		{
			get { return _id; }

			set
			{
				_id = value;
				OnPropertyChanged("Id");
			}
		}

		public string Name
		{
			get { return _name; }

			set
			{
				_name = value;
				OnPropertyChanged("Name");
			}
		}

		public RunState RunStatus
		{
			get { return _runStatus; }

			set
			{
				_runStatus = value;
				OnPropertyChanged("RunStatus");
			}
		}

		public State Status
		{
			get { return _status; }

			set
			{
				_status = value;
				OnPropertyChanged("Status");
			}
		}

		public PostProcessingState PostProcessingStatus
		{
			get { return _postProcessingStatus; }

			set
			{
				_postProcessingStatus = value;
				OnPropertyChanged("PostProcessingStatus");
			}
		}

		public bool Priority
		{
			get { return _priority; }

			set
			{
				_priority = value;
				OnPropertyChanged("Priority");
			}
		}

		public bool IsInTemp
		{
			get { return _isInTemp; }

			set
			{
				_isInTemp = value;
				OnPropertyChanged("IsInTemp");
			}
		}

		public long TotalSizeBytes
		{
			get { return _totalSizeBytes; }

			set
			{
				_totalSizeBytes = value;
				OnPropertyChanged("TotalSizeBytes");
			}
		}

		public long TransferredSizeBytes
		{
			get { return _transferredSizeBytes; }

			set
			{
				_transferredSizeBytes = value;
				OnPropertyChanged("TransferredSizeBytes");
			}
		}

		/// <summary>
		/// The current transfer rate; StringUtil.FormatDownloadProgress shows it with the time left.
		/// </summary>
		public long SpeedBytesPerSecond
		{
			get { return _speedBytesPerSecond; }

			set
			{
				_speedBytesPerSecond = value;
				OnPropertyChanged("SpeedBytesPerSecond");
			}
		}

		/// <summary>
		/// A fraction from 0 to 1.
		/// </summary>
		public double RepairProgress
		{
			get { return _repairProgress; }

			set
			{
				_repairProgress = value;
				OnPropertyChanged("RepairProgress");
			}
		}

		/// <summary>
		/// A fraction from 0 to 1.
		/// </summary>
		public double ExtractProgress
		{
			get { return _extractProgress; }

			set
			{
				_extractProgress = value;
				OnPropertyChanged("ExtractProgress");
			}
		}

		public string DownloadDirectory
		{
			get { return _downloadDirectory; }

			set
			{
				_downloadDirectory = value;
				OnPropertyChanged("DownloadDirectory");
			}
		}

		/// <summary>
		/// "download_source_index_filegroup" for a filegroup; DownloadSourceId then holds its id.
		/// </summary>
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

		/// <summary>
		/// Always set; Value 0 means no error.
		/// </summary>
		public DownloadError Error
		{
			get { return _error; }

			set
			{
				_error = value;
				OnPropertyChanged("Error");
			}
		}

		/// <summary>
		/// Reads one element of the daemon's "downloads" list. Every key must be present, the
		/// states as their numeric codes and "error" as an object (value 0 when there is none).
		/// </summary>
		public static Download FromResponse(dynamic item)
		{
			var download = new Download();

			download.Id = item["id"];
			download.Name = item["name"];
			download.RunStatus = (RunState) item["run_status"];
			download.Status = (State) item["status"];
			download.PostProcessingStatus = (PostProcessingState) item["post_processing_status"];
			download.Priority = item["priority"];
			download.IsInTemp = item["is_in_temp"];
			download.TotalSizeBytes = item["total_size_bytes"];
			download.TransferredSizeBytes = item["transferred_size_bytes"];
			download.SpeedBytesPerSecond = item["speed_bytes_per_second"];
			download.RepairProgress = item["repair_progress"];
			download.ExtractProgress = item["extract_progress"];
			download.DownloadDirectory = item["download_directory"];
			download.DownloadSource = item["download_source"];
			download.DownloadSourceId = item["download_source_id"];
			download.Error = DownloadError.FromResult(item["error"]);

			return download;
		}

		/// <summary>
		/// Takes over the state of a fresh copy of the same download, raising PropertyChanged for
		/// each property.
		/// </summary>
		public void CopyFrom(Download other)
		{
			Id = other.Id;
			Name = other.Name;
			RunStatus = other.RunStatus;
			Status = other.Status;
			PostProcessingStatus = other.PostProcessingStatus;
			Priority = other.Priority;
			IsInTemp = other.IsInTemp;
			TotalSizeBytes = other.TotalSizeBytes;
			TransferredSizeBytes = other.TransferredSizeBytes;
			SpeedBytesPerSecond = other.SpeedBytesPerSecond;
			RepairProgress = other.RepairProgress;
			ExtractProgress = other.ExtractProgress;
			DownloadDirectory = other.DownloadDirectory;
			DownloadSource = other.DownloadSource;
			DownloadSourceId = other.DownloadSourceId;
			Error = other.Error;
		}

		public override bool Equals(object obj)
		{
			var other = obj as Download;
			return other != null && other.Id == Id;
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
