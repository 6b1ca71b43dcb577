/*
 * Backs the files page for one filegroup. The constructor wires up the commands and at once queues
 * a search request for the group's files. When the reply arrives, the files fill an observable
 * list. While the request runs, Loading shows a wait cursor. The download commands resolve an
 * IDownloadService from the Ninject kernel when they run, either per file or for the whole group,
 * and the selected-files command relies on the page setting SelectedFiles.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Selberex.Download;
using Selberex.Models;
using Selberex.Panes;
using Selberex.Protocol;
using Selberex.Resources;
using Ninject;

namespace Selberex.Files {
    public class FilesPageViewModel : ViewModelBase {
        private readonly IKernel _kernel;
        private bool _copyrightPopupShown;
        private bool _loading;

        private readonly ObservableCollection<FileDataGridItem> _results =
            new ObservableCollection<FileDataGridItem>();

        public FilesPageViewModel(IKernel kernel, string filegroupId, string filegroupSubject) {
            _kernel = kernel;
            FilegroupId = filegroupId;
            FilegroupSubject = filegroupSubject;
            ShowCopyrightPopup = new RelayCommand(() => CopyrightPopupShown = true);
            HideCopyrightPopup = new RelayCommand(() => CopyrightPopupShown = false);
            DownloadCommand = new RelayCommand<IDataGridItem>(OnDownloadCommandExecute);
            // AreFilesSelected is the can-execute check, so this command runs only once
            // SelectedFiles holds at least one item.
            DownloadSelectedFilesCommand = new RelayCommand(OnDownloadSelectedFilesCommandExecute,
                AreFilesSelected);
            DownloadAllCommand = new RelayCommand(() => {
                _kernel.Get<IDownloadService>().DownloadFilegroup(
                    FilegroupId);
            });
            LoadFiles();
        }

        public string FilegroupId { get; set; }

        public string FilegroupSubject { get; set; }

        public ObservableCollection<FileDataGridItem> Results => _results;

        /// <summary>
        /// The header is not recomputed on its own: the load callback raises its change after
        /// filling the list, so the count shown is the list size at that moment.
        /// </summary>
        public string Header => string.Format(Strings.FilesPageViewModel_Header_Files, _results.Count);

        public RelayCommand HideCopyrightPopup { get; set; }

        public RelayCommand ShowCopyrightPopup { get; set; }

        public RelayCommand<IDataGridItem> DownloadCommand { get; private set; }

        public RelayCommand DownloadSelectedFilesCommand { get; private set; }

        public RelayCommand DownloadAllCommand { get; private set; }


        public Cursor Cursor => Loading ? Cursors.Wait : Cursors.Arrow;

        /// <summary>
        /// The setter raises a change for Cursor, which is derived from this value, and not for
        /// Loading itself.
        /// </summary>
        protected bool Loading {
            get { return _loading; }
            set {
                _loading = value;
                RaisePropertyChanged("Cursor");
            }
        }

        public bool CopyrightPopupShown {
            get { return _copyrightPopupShown; }
            set {
                var oldValue = _copyrightPopupShown;
                _copyrightPopupShown = value;
                // Passing false stops MvvmLight from broadcasting this change through its
                // Messenger, so only bound listeners are told.
                RaisePropertyChanged(nameof(CopyrightPopupShown), oldValue, value, false);
            }
        }

        public IEnumerable<IDataGridItem> SelectedFiles { get; set; }

        private bool AreFilesSelected() {
            return SelectedFiles != null && SelectedFiles.Any();
        }

        private void OnDownloadSelectedFilesCommandExecute() {
            foreach (var selectedFile in SelectedFiles) {
                OnDownloadCommandExecute(selectedFile);
            }
        }

        private void LoadFiles() {
            Loading = true;
            _results.Clear();

            var request = new ProtocolRequest("search", "get_files_for_filegroup", new Dictionary<string, object> {
                {
                    "filegroup_id",
                    FilegroupId
                }
            }, ProtocolRequest.RequestPriority.PriorityNormal);

            var protocolconnection = _kernel.Get<ProtocolConnection>();
            // The success callback and the error callback both clear Loading, so the wait cursor
            // ends either way.
            protocolconnection.QueueRequest(request,
                response => {
                    Loading = false;
                    // The list is cleared again here so that its rows come only from this reply.
                    _results.Clear();

                    // Each entry of the reply's files parameter is handled dynamically and turned
                    // into a File before it is wrapped for the grid.
                    foreach (dynamic file in response.Parameter["files"]) {
                        _results.Add(new FileDataGridItem(File.FromResponse(file)));
                    }

                    RaisePropertyChanged("Header");
                }, (error, e, response) => { Loading = false; }, 300000);
        }

        private void OnDownloadCommandExecute(IDataGridItem dataGridItem) {
            // Items that are not a FileDataGridItem are skipped without notice. A download uses
            // the item's id, subject and size plus this page's filegroup subject.
            var file = dataGridItem as FileDataGridItem;

            if (file == null) {
                return;
            }

            _kernel.Get<IDownloadService>().DownloadFile(
                dataGridItem.Id,
                dataGridItem.Subject,
                FilegroupSubject,
                dataGridItem.Size
                );
        }
    }
}
