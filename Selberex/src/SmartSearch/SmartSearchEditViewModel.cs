/*
 * Edits one stored smart search identified by its id. Start queues a normal-priority smart_search
 * get request; when it answers, the handler builds SmartSearch from the response parameters and
 * loads the stored UI hints into the predicate editor, if one is attached.
 * UpdateSmartSearchWithPredicates writes the editor results back into the search. Save sends the
 * object through the default messenger and then closes the window. Window must be assigned before
 * either command runs, and saving stays disabled until the response has filled SmartSearch.
 */
namespace Selberex.SmartSearch
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.CommandWpf;
    using Selberex.PredicateEditor;
    using Selberex.Protocol;
    using Selberex.SmartSearch.Messages;
    using Selberex.Search;
    using Ninject;
    using GalaSoft.MvvmLight.Messaging;

    public class SmartSearchEditViewModel : ViewModelBase
    {
        private readonly IKernel _kernel;

        private readonly int _smartSearchId;

        private SmartSearch _smartSearch;

        public Selberex.PredicateEditor.PredicateEditor PredicateEditor { get; set; }

        public ICommand SaveCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Maps the MediaType string to the enum: "video" and "music" get their own values, and
        /// null or any other string reads as All. With no loaded search, the getter reports All and
        /// the setter does nothing.
        /// </summary>
        public SearchType SearchMode
        {
            get
            {
                if (this.SmartSearch == null)
                {
                    return SearchType.All;
                }

                if (this.SmartSearch.MediaType == "video")
                {
                    return SearchType.Video;
                }
                else if (this.SmartSearch.MediaType == "music")
                {
                    return SearchType.Music;
                }
                else
                {
                    return SearchType.All;
                }
            }
            set
            {
                if (this.SmartSearch == null)
                {
                    return;
                }

                switch (value)
                {
                    case SearchType.All:
                        // All is stored as a null MediaType, which the getter reads back as All.
                        this.SmartSearch.MediaType = null;
                        break;
                    case SearchType.Video:
                        this.SmartSearch.MediaType = "video";
                        break;
                    case SearchType.Music:
                        this.SmartSearch.MediaType = "music";
                        break;
                }
            }
        }

        public SmartSearch SmartSearch
        {
            get { return _smartSearch; }
            set
            {
                _smartSearch = value;
                this.RaisePropertyChanged("SmartSearch");
                // SearchMode is derived from SmartSearch, so replacing the object must also
                // refresh bindings on SearchMode.
                this.RaisePropertyChanged("SearchMode");
            }
        }

        public SmartSearchEditWindow Window { get; set; }

        public SmartSearchEditViewModel(IKernel kernel, int smartSearchId)
        {
            _kernel = kernel;
            _smartSearchId = smartSearchId;

            // CanSave is false until the Start response arrives, and also while the name or the
            // query is blank; for example, a name of only spaces disables saving.
            this.SaveCommand = new RelayCommand(this.OnSaveCommandExecute, this.CanSave);
            this.CancelCommand = new RelayCommand(this.OnCancelExecute);
        }

        private void OnCancelExecute()
        {
            this.Window.Close();
        }

        private bool CanSave()
        {
            if (this.SmartSearch == null)
            {
                return false;
            }

            return !String.IsNullOrWhiteSpace(this.SmartSearch.Name) && !String.IsNullOrWhiteSpace(this.SmartSearch.Query);
        }

        private void OnSaveCommandExecute()
        {
            // Changes leave only by this message, so whatever is registered for
            // UpdateSmartSearchMessage does the actual saving.
            Messenger.Default.Send(new UpdateSmartSearchMessage(_smartSearch));

            this.Window.Close();
        }


        /// <summary>
        /// Assign PredicateEditor before the response arrives if it should be filled from the
        /// stored hints, because the handler checks for the editor only once, when it runs.
        /// </summary>
        public void Start()
        {
            ProtocolConnection protocol = _kernel.Get<ProtocolConnection>();
            protocol.QueueRequest(new ProtocolRequest("smart_search", "get", new Dictionary<string, object>()
            {
                { "id", _smartSearchId},
            }, ProtocolRequest.RequestPriority.PriorityNormal), response =>
            {
                this.SmartSearch = Selberex.SmartSearch.SmartSearch.FromRawResponse(response.Parameter);

                if (this.PredicateEditor != null)
                {
                    this.PredicateEditor.Results = PredicateEditorResultEntry.Deserialize(this.SmartSearch.UIHints);
                }

            }, (error, message, response) =>
            {
                Console.WriteLine("Error?");
            }, 300000);
        }

        public void UpdateSmartSearchWithPredicates()
        {
            if (_smartSearch == null)
            {
                return;
            }

            // Predicates and hints are both rebuilt from the same Results, so the hints that Start
            // later deserializes into the editor match the saved predicates.
            _smartSearch.SearchPredicates = DefaultSearchPredicates.SearchPredicatesFromPredicateResults(this.PredicateEditor.Results);
            _smartSearch.UIHints = PredicateEditorResultEntry.Serialize(this.PredicateEditor.Results);
        }

        public enum SearchType
        {
            All,

            Video,

            Music,
        }
    }
}
