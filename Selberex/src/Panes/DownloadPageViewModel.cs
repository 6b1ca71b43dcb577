/*
 * View model for the download list page. It exposes the shared download collection, a total-size
 * label, and commands for pausing, resuming, removing, clearing, reordering and opening downloads.
 * The collection and the services are resolved from the Ninject kernel on each use. The commands
 * act on SelectedDownloads, which the view keeps in step with the grid. Whenever a download
 * changes state or the collection changes, the constructor's handlers ask WPF to re-query the
 * CanExecute checks and refresh the size label.
 */
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Selberex.Download;
using Selberex.Models;
using Selberex.Resources;
using Selberex.Util;
using Ninject;

namespace Selberex.Panes
{
    using Download = Selberex.Models.Download;

    public class DownloadPageViewModel : ViewModelBase
    {
        private readonly IKernel _kernel;

        public DownloadPageViewModel(IKernel kernel)
        {
            _kernel = kernel;

            // Each command pairs an action with a CanExecute check. Move-to-top and move-up share
            // CanMoveUp, and the two downward moves share CanMoveDown.
            RemoveDownloadsCommand = new RelayCommand(RemoveDownloadsCommandExecute, CanRemoveDownloadsCommand);
            ResumeAllDownloadsCommand = new RelayCommand(ResumeAllDownloadsExecute, CanResumeAllDownloads);
            PauseAllDownloadsCommand = new RelayCommand(PauseAllDownloadsExecute, CanPauseAllDownloads);
            ClearFinishedCommand = new RelayCommand(ClearFinishedExecute, CanClearFinished);
            OpenDownloadFolderCommand = new RelayCommand(OpenDownloadFolderExecute, CanOpenDownloadFolder);
            PauseSelectedDownloadsCommand = new RelayCommand(PauseSelectedDownloadsExecute, CanPauseSelectedDownloads);
            ResumeSelectedDownloadsCommand = new RelayCommand(ResumeSelectedDownloadsExecute,
                                                              CanResumeSelectedDownloads);
            MoveToTopCommand = new RelayCommand(MoveToTopCommandExecute, CanMoveUp);
            MoveUpCommand = new RelayCommand(MoveUpCommandExecute, CanMoveUp);
            MoveDownCommand = new RelayCommand(MoveDownCommandExecute, CanMoveDown);
            MoveToBottomCommand = new RelayCommand(MoveToBottomCommandExecute, CanMoveDown);

            IDownloadStatus downloadStatus = _kernel.Get<IDownloadStatus>();
            downloadStatus.DownloadStateChanged += (d, e) =>
                                                   {
                                                       // RelayCommand from the CommandWpf namespace hooks
                                                       // CommandManager.RequerySuggested, so this call
                                                       // makes WPF re-evaluate the CanExecute methods after
                                                       // a state change.
                                                       CommandManager.InvalidateRequerySuggested();
                                                       RaisePropertyChanged("LocalizedTotalDownloadSize");
                                                   };
            Downloads.CollectionChanged += (d, e) =>
                                           {
                                               CommandManager.InvalidateRequerySuggested();
                                               RaisePropertyChanged("LocalizedTotalDownloadSize");
                                           };
        }

        /// <summary>
        /// Sums the sizes of unfinished downloads. For example, a running download of 100 bytes, a
        /// paused one of 200 and a finished one of 500 give 300, which is formatted into the
        /// localized text. An empty list, or one holding only finished downloads, gives an empty
        /// string.
        /// </summary>
        public string LocalizedTotalDownloadSize
        {
            get
            {
                var totalDownloadSize = Downloads
                    .Where(download => download.RunStatus != Download.RunState.Finished)
                    .Sum(download => download.TotalSizeBytes);
                return totalDownloadSize == 0 ? "" : string.Format(Strings.DownloadPageViewModel_LocalizedTotalDownloadSize, Size.FormatSize(totalDownloadSize));
            }
        }

        private void MoveToBottomCommandExecute()
        {
            // Every selected unfinished download is sent to the index equal to the collection
            // count, and finished ones stay in place. The loop walks a copy of the selection, so
            // the service's reordering does not affect the enumeration.
            foreach (var download in SelectedDownloads.ToList())
            {
                if (download.RunStatus != Download.RunState.Finished)
                {
                    _kernel.Get<IDownloadService>()
                         .MoveDownloadToIndex(download, Downloads.Count);
                }
            }
        }

        private void MoveDownCommandExecute()
        {
            if (!SelectedDownloads.Any())
            {
                return;
            }

            // The target is one past the last selected item. For example, a last selection at
            // index 4 gives target 5, and each unfinished selected download is moved there in
            // selection order.
            Download download = SelectedDownloads.Last();
            int index = Downloads.IndexOf(download);
            int newIndex = index + 1;

            foreach (var currentDownload in SelectedDownloads.ToList())
            {
                if (currentDownload.RunStatus != Download.RunState.Finished)
                {
                    _kernel.Get<IDownloadService>()
                         .MoveDownloadToIndex(currentDownload, newIndex);
                }
            }
        }

        private void MoveUpCommandExecute()
        {
            if (!SelectedDownloads.Any())
            {
                return;
            }

            // The target is one above the first selected item, clamped at 0. For example, a first
            // selection at index 3 gives target 2, and a first selection at index 0 stays at 0.
            Download download = SelectedDownloads.First();
            int index = Downloads.IndexOf(download);
            int newIndex = index - 1;

            if (newIndex < 0)
            {
                newIndex = 0;
            }

            foreach (var currentDownload in SelectedDownloads.ToList())
            {
                if (currentDownload.RunStatus != Download.RunState.Finished)
                {
                    _kernel.Get<IDownloadService>()
                         .MoveDownloadToIndex(currentDownload, newIndex);
                }
            }
        }

        private void MoveToTopCommandExecute()
        {
            // Every unfinished selected download is moved to index 0, in selection order.
            foreach (var download in SelectedDownloads.ToList())
            {
                if (download.RunStatus != Download.RunState.Finished)
                {
                    _kernel.Get<IDownloadService>()
                           .MoveDownloadToIndex(download, 0);
                }
            }
        }

        private bool CanMoveDown()
        {
            // Moving is blocked only when exactly one item is selected and it is already last.
            // Multiple selections and an empty selection leave the command enabled.
            return !(SelectedDownloads != null && SelectedDownloads.Count() == 1 && IsBottom(SelectedDownloads.First()));
        }

        /// <summary>
        /// Applies the same rule as CanMoveDown, checked against the top position instead.
        /// </summary>
        private bool CanMoveUp()
        {
            return !(SelectedDownloads != null && SelectedDownloads.Count() == 1 && IsTopmost(SelectedDownloads.First()));
        }

        private bool IsBottom(Download download)
        {
            int index = Downloads.IndexOf(download);
            return index == (Downloads.Count - 1);
        }

        private bool IsTopmost(Download download)
        {
            // A download that is not in the collection gives index -1, so it never counts as
            // topmost.
            int index = Downloads.IndexOf(download);
            return index == 0;
        }

        /// <summary>
        /// Resolved from the kernel on every read rather than cached.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Download> Downloads
        {
            get { return _kernel.Get<IDownloadStatus>().Downloads; }
        }

        /// <summary>
        /// This is empty until the view sets it on the grid's first selection change, so the
        /// commands can run before any row was selected.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Download> SelectedDownloads { get; set; } = Enumerable.Empty<Download>();

        public RelayCommand RemoveDownloadsCommand { get; private set; }
        public RelayCommand ResumeAllDownloadsCommand { get; private set; }
        public RelayCommand PauseAllDownloadsCommand { get; private set; }
        public RelayCommand ClearFinishedCommand { get; private set; }
        public RelayCommand OpenDownloadFolderCommand { get; private set; }
        public RelayCommand PauseSelectedDownloadsCommand { get; private set; }
        public RelayCommand ResumeSelectedDownloadsCommand { get; private set; }
        public RelayCommand MoveToTopCommand { get; private set; }
        public RelayCommand MoveUpCommand { get; private set; }
        public RelayCommand MoveDownCommand { get; private set; }
        public RelayCommand MoveToBottomCommand { get; private set; }

        /// <summary>
        /// Enabled when at least one selected download is paused. The execute method then resumes
        /// only those, leaving other selected downloads untouched.
        /// </summary>
        private bool CanResumeSelectedDownloads()
        {
            return SelectedDownloads != null && SelectedDownloads.Any(
                x => x.RunStatus == Download.RunState.Paused
                );
        }

        private void ResumeSelectedDownloadsExecute()
        {
            foreach (var download in SelectedDownloads.Where(
                selectedDownload => selectedDownload.RunStatus == Download.RunState.Paused
                ))
            {
                _kernel.Get<IDownloadService>().ResumeDownload(download.Id, null);
            }
        }

        /// <summary>
        /// Queued and running both count as pausable, matching the filter in
        /// PauseSelectedDownloadsExecute and in CanPauseAllDownloads.
        /// </summary>
        private bool CanPauseSelectedDownloads()
        {
            return SelectedDownloads != null &&
                SelectedDownloads.Any(x => x.RunStatus == Download.RunState.Queued || x.RunStatus == Download.RunState.Running);
        }

        private void PauseSelectedDownloadsExecute()
        {
            foreach (var download in SelectedDownloads.Where(selectedDownload => selectedDownload.RunStatus == Download.RunState.Queued || selectedDownload.RunStatus == Download.RunState.Running))
            {
                _kernel.Get<IDownloadService>().PauseDownload(download.Id, null);
            }
        }

        /// <summary>
        /// Only a single selection enables this, so OpenDownloadFolderExecute can take the first
        /// item as the one to open.
        /// </summary>
        private bool CanOpenDownloadFolder()
        {
            return SelectedDownloads != null && SelectedDownloads.Count() == 1;
        }

        private void OpenDownloadFolderExecute()
        {
            Util.File.OpenDirectory(SelectedDownloads.First()
                                                .DownloadDirectory);
        }

        /// <summary>
        /// This check and the pause-all and resume-all checks look at Downloads rather than the
        /// selection, so they work with nothing selected.
        /// </summary>
        private bool CanClearFinished()
        {
            return Downloads.Any(download => download.RunStatus == Download.RunState.Finished);
        }

        private void ClearFinishedExecute()
        {
            _kernel.Get<IDownloadService>().ClearFinished(null);
        }

        private bool CanPauseAllDownloads()
        {
            return Downloads.Any(
                download => download.RunStatus == Download.RunState.Queued || download.RunStatus == Download.RunState.Running
                );
        }

        private void PauseAllDownloadsExecute()
        {
            _kernel.Get<IDownloadService>().PauseAll(null);
        }

        private bool CanResumeAllDownloads()
        {
            return Downloads.Any(download => download.RunStatus == Download.RunState.Paused);
        }

        private void ResumeAllDownloadsExecute()
        {
            _kernel.Get<IDownloadService>().ResumeAll(null);
        }

        private bool CanRemoveDownloadsCommand()
        {
            return SelectedDownloads != null && SelectedDownloads.Any();
        }

        private void RemoveDownloadsCommandExecute()
        {
            // Every selected download is removed by id, whatever its state, with one service call
            // each.
            foreach (Download selectedDownload in SelectedDownloads)
            {
                _kernel.Get<IDownloadService>().RemoveDownload(selectedDownload.Id, true, null);
            }
        }
    }
}
