/*
 * Drives the NZB part chooser dialog. The constructor reads the whole NZB file into memory and
 * queues an analyze_nzb_file request that sends the bytes to the daemon as Base64. On success,
 * each returned info becomes an NzbFile in the observable list the dialog binds to; on failure, an
 * error message is broadcast and the window is closed. The selection commands rewrite every
 * entry's Selected flag. The download command passes the still-selected part numbers, with the
 * original bytes and file name, to the download service and then closes. Window must be set before
 * a failure reply or a download press, because both call Close on it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Ninject;
using Selberex.Download;
using Selberex.Messages;
using Selberex.Protocol;
using Selberex.Resources;
using Selberex.Util;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json.Linq;
using ErrorMessage = Selberex.Messages.ErrorMessage;

namespace Selberex.NZB
{
    /// <summary>
    /// View Model for the NZB file chooser dialog.
    /// </summary>
    public class NzbFileChooserViewModel : ViewModelBase
    {
        private readonly IKernel _kernel;
        /// <summary>
        /// Raw file contents kept for the dialog's lifetime: sent Base64-encoded for analysis and
        /// later passed unchanged to the download service.
        /// </summary>
        private readonly byte[] _nzbData;
        /// <summary>
        /// Filled only by FetchedNzbInfos, and never cleared here.
        /// </summary>
        private readonly ObservableCollection<NzbFile> _nzbInfos = new ObservableCollection<NzbFile>();
        private readonly string _nzbFileName;

        public NzbFileChooserViewModel(string nzbFilePath, IKernel kernel)
        {
            // ReadAllBytes throws on a missing or unreadable path, so construction fails for such
            // a file.
            _nzbData = System.IO.File.ReadAllBytes(nzbFilePath);
            // Drops the directory and the last extension; for example, a path ending in movie.nzb
            // gives movie.
            _nzbFileName = Path.GetFileNameWithoutExtension(nzbFilePath);
            _kernel = kernel;

            SelectAllCommand = new RelayCommand(SelectAllCommandExecute);
            SelectNoneCommand = new RelayCommand(SelectNoneCommandExecute);
            InverseSelectionCommand = new RelayCommand(InverseSelectionCommandExecute);
            OnlyPar2Command = new RelayCommand(OnlyPar2CommandExecute);
            OnlyRarCommand = new RelayCommand(OnlyRarCommandExecute);
            DownloadCommand = new RelayCommand(DownloadCommandExecute);

            // Runs after the fields and commands are assigned, because the request callbacks use
            // them.
            FetchNzbInfos();
        }

        public ObservableCollection<NzbFile> NzbInfos
        {
            get { return _nzbInfos; }
        }

        public ICommand SelectAllCommand { get; private set; }
        public ICommand SelectNoneCommand { get; private set; }
        public ICommand InverseSelectionCommand { get; private set; }
        public ICommand OnlyPar2Command { get; private set; }
        public ICommand OnlyRarCommand { get; private set; }
        public ICommand DownloadCommand { get; private set; }

        /// <summary>
        /// A reference to the parent window. Used to close it after the download started.
        /// </summary>
        public Window Window { get; set; }

        #region Button actions
        private void DownloadCommandExecute()
        {
            // Collects the Number of each selected entry, in list order.
            var selectedNzbParts = (from nzbInfo in NzbInfos where nzbInfo.Selected select nzbInfo.Number).ToList();
            
            // With nothing selected no download is started, but the window still closes below.
            if (selectedNzbParts.Count > 0)
            {
                _kernel.Get<IDownloadService>().DownloadNzb(_nzbData, _nzbFileName, selectedNzbParts, null);
            }
            Window.Close();
        }

        private void OnlyRarCommandExecute()
        {
            // Matches .rar or a dot, r and two or three digits anywhere in the subject, ignoring
            // case; for example, movie.R01 matches and movie.par2 does not.
            var regex = new Regex(@"\.(rar|r\d{2,3})", RegexOptions.IgnoreCase);
            foreach (var nzbInfo in NzbInfos)
            {
                // Every entry is reassigned, so non-matching entries are deselected rather than
                // left as they were.
                nzbInfo.Selected = regex.IsMatch(nzbInfo.Subject);
            }
        }

        private void OnlyPar2CommandExecute()
        {
            foreach (var nzbInfo in NzbInfos)
            {
                // A plain substring test after lowercasing, so a subject containing .PAR2 also
                // counts.
                nzbInfo.Selected = nzbInfo.Subject.ToLower().Contains(".par2");
            }
        }

        private void InverseSelectionCommandExecute()
        {
            foreach (var nzbInfo in NzbInfos)
            {
                nzbInfo.Selected = !nzbInfo.Selected;
            }
        }

        private void SelectNoneCommandExecute()
        {
            foreach (var nzbInfo in NzbInfos)
            {
                nzbInfo.Selected = false;
            }
        }

        private void SelectAllCommandExecute()
        {
            foreach (var nzbInfo in NzbInfos)
            {
                nzbInfo.Selected = true;
            }
        }
        #endregion

        /// <summary>
        /// Retrieves a list of NZB file parts by asking the daemon to analyze the NZB file.
        /// </summary>
        private void FetchNzbInfos()
        {
            // Send NZB-file data to the daemon.
            string nzbFileData = Convert.ToBase64String(_nzbData);
            // The request carries the Base64 data under nzb_data at normal priority, with 300000
            // as the last argument; success goes to FetchedNzbInfos and failure to
            // FailedToFetchNzbInfos.
            var protocolConnection = _kernel.Get<ProtocolConnection>();
            
            // Send the request to the daemon
            protocolConnection.QueueRequest(new ProtocolRequest("download", "analyze_nzb_file", new Dictionary<string, object> { { "nzb_data", nzbFileData } }, ProtocolRequest.RequestPriority.PriorityNormal),
                                            FetchedNzbInfos,
                                            FailedToFetchNzbInfos,
                                            300000);
        }

        /// <summary>
        /// Called when the NZB file wasn't analyzed correctly.
        /// </summary>
        /// <param name="error">The error we encountered</param>
        /// <param name="message">A short description of the error</param>
        /// <param name="response">The original response</param>
        private void FailedToFetchNzbInfos(ProtocolConnection.ProtocolConnectionError error, string message, ProtocolResponse response)
        {
            // Broadcasts on the default messenger with the connection's message as detail, then
            // closes the dialog, since there is no list to show.
            Messenger.Default.Send(new Messages.ErrorMessage(Strings.NzbFileChooserViewModel_FailedToFetchNzbInfos_Title, Strings.NzbFileChooserViewModel_FailedToFetchNzbInfos_Message, message));
            Window.Close();
        }

        /// <summary>
        /// Called when the NZB file was correctly analyzed by the daemon.
        /// </summary>
        private void FetchedNzbInfos(ProtocolResponse response)
        {
            // Add the retrieved data to the list 
            foreach (dynamic info in response.Parameter["infos"])
            {
                // The cast requires each info to be a JSON object, and the next line needs
                // subject, size and number keys on it.
                var obj = (JObject) info;
                // Entries are appended in the daemon's order; number is the value
                // DownloadCommandExecute later sends back.
                _nzbInfos.Add(new NzbFile((obj["subject"]).ToString(), obj["size"].Value<long>(), obj["number"].Value<int>()));
            }
        }
    }
}
