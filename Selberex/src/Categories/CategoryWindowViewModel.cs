/*
 * Backs the window for creating or editing a category, which is a named set of at most 30
 * newsgroups picked from the list the server returns. The constructor wires a filtered view over
 * the server list and queues the asynchronous newsgroup request. It then builds the commands, and
 * for an edit it seeds the chosen list from the given names and locks the name. The view fills the
 * two selection collections, and each change to them makes WPF requery the commands, whose checks
 * read the selections, the limit and Loading. Save sends the name and the chosen real names; on
 * success it broadcasts messages to close the window and reload categories.
 */
using System.Linq;
using Ninject;

namespace Selberex.Categories {
    public class CategoryWindowViewModel : GalaSoft.MvvmLight.ViewModelBase {
        /// <summary>
        /// Cap on chosen newsgroups: CanAddNewsgroups turns false at this count, and
        /// AddNewsgroupsCommand stops adding once it is reached.
        /// </summary>
        private const int NewsgroupCategoryLimit = 30;
        private readonly Ninject.IKernel _kernel;

        /// <summary>
        /// The category's current newsgroups; SaveCommandExecute sends these, and CanSave requires
        /// at least one.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<Selberex.Panes.Newsgroup> _chosenNewsgroups =
            new System.Collections.ObjectModel.ObservableCollection<Selberex.Panes.Newsgroup>();

        /// <summary>
        /// Filtered view over _newsgroups, exposed as Newsgroups, so filtering never changes the
        /// underlying list.
        /// </summary>
        private readonly System.Windows.Data.CollectionViewSource _newsgroupSource =
            new System.Windows.Data.CollectionViewSource();

        /// <summary>
        /// Full server list, filled only by the success callback in LoadNewsgroups.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<Selberex.Panes.Newsgroup> _newsgroups =
            new System.Collections.ObjectModel.ObservableCollection<Selberex.Panes.Newsgroup>();

        /// <summary>
        /// Items selected in the chosen list; RemoveNewsgroupsCommand removes exactly these.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<Selberex.Panes.Newsgroup>
            _selectedChosenNewsgroups =
                new System.Collections.ObjectModel.ObservableCollection<Selberex.Panes.Newsgroup>();

        /// <summary>
        /// Items selected in the server list; AddNewsgroupsCommand adds from these.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<Selberex.Panes.Newsgroup>
            _selectedOriginalNewsgroups =
                new System.Collections.ObjectModel.ObservableCollection<Selberex.Panes.Newsgroup>();

        private bool _loading;
        private string _newsgroupFilter;
        private string _windowTitle;

        public CategoryWindowViewModel(Ninject.IKernel kernel, string categoryName,
            System.Collections.Generic.IEnumerable<string> newsgroups = null) {
            _kernel = kernel;
            CategoryName = categoryName;

            _newsgroupSource.Source = _newsgroups;
            // A null filter accepts every item; otherwise RealName must contain the filter as a
            // case-sensitive substring, so "binaries" matches "alt.binaries.x" but not
            // "alt.Binaries.x", and an empty filter accepts all.
            _newsgroupSource.Filter += delegate(object sender, System.Windows.Data.FilterEventArgs e) {
                var newsgroup = (Selberex.Panes.Newsgroup) e.Item;
                e.Accepted = NewsgroupFilter == null || newsgroup.RealName.Contains(NewsgroupFilter);
            };

            // Runs before the commands are built, so Loading is already true and they start
            // disabled until the response or the failure arrives.
            LoadNewsgroups();

            AddNewsgroups = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(AddNewsgroupsCommand, CanAddNewsgroups);
            RemoveNewsgroups = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(RemoveNewsgroupsCommand,
                CanRemoveNewsgroups);

            CancelCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(
                () =>
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(
                        new Selberex.Messages.CloseCategoryWindowMessage()));

            SaveCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(SaveCommandExecute, CanSave);

            // A non-null list means edit mode: the name is locked and the given names become the
            // starting chosen list, each paired with its abbreviation.
            if (newsgroups != null) {
                WindowTitle = Selberex.Resources.Strings.CategoryWindowViewModel_CategoryWindowViewModel_Edit_Category_Window_Title;
                CategoryNameEditable = false;
                foreach (var newsgroup in newsgroups) {
                    _chosenNewsgroups.Add(new Selberex.Panes.Newsgroup(newsgroup,
                        Selberex.Util.StringUtil.AbbreviateNewsgroup(newsgroup)));
                }
            }
            else {
                WindowTitle = Selberex.Resources.Strings.CategoryWindowViewModel_CategoryWindowViewModel_New_Category_Window_Title;
                CategoryNameEditable = true;
            }
        }

        public string WindowTitle {
            get { return _windowTitle; }
            set {
                _windowTitle = value;
                RaisePropertyChanged("WindowTitle");
            }
        }

        /// <summary>
        /// Raises no change notification; CanSave reads it whenever the commands are requeried.
        /// </summary>
        public string CategoryName { get; set; }

        /// <summary>
        /// Cursor is derived from this flag, so both properties are announced on each change.
        /// </summary>
        public bool Loading {
            get { return _loading; }
            set {
                _loading = value;
                RaisePropertyChanged("Loading");
                RaisePropertyChanged("Cursor");
            }
        }

        public bool CategoryNameEditable { get; set; }

        public System.Windows.Input.Cursor Cursor {
            get { return Loading ? System.Windows.Input.Cursors.Wait : System.Windows.Input.Cursors.Arrow; }
        }

        public System.ComponentModel.ICollectionView Newsgroups {
            get { return _newsgroupSource.View; }
        }

        /// <summary>
        /// Setting the filter reruns the Filter delegate over every item through Refresh.
        /// </summary>
        public string NewsgroupFilter {
            get { return _newsgroupFilter; }
            set {
                _newsgroupFilter = value;
                Newsgroups.Refresh();
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<Selberex.Panes.Newsgroup> ChosenNewsgroups {
            get { return _chosenNewsgroups; }
        }

        public System.Collections.ObjectModel.ObservableCollection<Selberex.Panes.Newsgroup> SelectedChosenNewsgroups {
            get { return _selectedChosenNewsgroups; }
        }

        public System.Collections.ObjectModel.ObservableCollection<Selberex.Panes.Newsgroup> SelectedOriginalNewsgroups {
            get { return _selectedOriginalNewsgroups; }
        }

        public System.Windows.Input.ICommand AddNewsgroups { get; private set; }

        public System.Windows.Input.ICommand RemoveNewsgroups { get; private set; }

        public System.Windows.Input.ICommand CancelCommand { get; private set; }

        public System.Windows.Input.ICommand SaveCommand { get; private set; }

        public bool Saving { get; set; }

        /// <summary>
        /// Called once from the constructor, so each selection handler is attached only once.
        /// </summary>
        private void LoadNewsgroups() {
            Loading = true;

            // A selection change alone does not make WPF recheck CanExecute, so it is forced here.
            SelectedOriginalNewsgroups.CollectionChanged += (d, e) => {
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            };

            SelectedChosenNewsgroups.CollectionChanged += (d, e) => {
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            };

            var request = new Selberex.Protocol.ProtocolRequest("browse", "request_newsgroups");

            var connection = _kernel.Get<Selberex.Protocol.ProtocolConnection>();
            connection.QueueRequest(request,
                delegate(Selberex.Protocol.ProtocolResponse response) {
                    // Loading is cleared before the items are added; the failure callback also
                    // clears it and leaves the list empty.
                    Loading = false;
                    // Each entry is expected to be indexable by "name"; only that field is read.
                    dynamic newsgroups = response.Parameter["newsgroups"];
                    foreach (var group in newsgroups) {
                        var name = (string) group["name"];
                        _newsgroups.Add(new Selberex.Panes.Newsgroup(name,
                            Selberex.Util.StringUtil.AbbreviateNewsgroup(name)));
                    }
                },
                delegate {
                    Loading = false;
                });
        }

        private bool CanRemoveNewsgroups() {
            return SelectedChosenNewsgroups.Count > 0 && !Loading;
        }

        private void RemoveNewsgroupsCommand() {
            // Works from a copy, so removals that change SelectedChosenNewsgroups cannot disturb
            // the loop.
            var newsgroupsToRemove = new System.Collections.Generic.List<Selberex.Panes.Newsgroup>(SelectedChosenNewsgroups);
            foreach (var newsgroup in newsgroupsToRemove) {
                ChosenNewsgroups.Remove(newsgroup);
            }
        }

        private bool CanAddNewsgroups() {
            // Blocks adding once the chosen list holds 30 items, even if the selection contains
            // only duplicates.
            return SelectedOriginalNewsgroups.Count > 0 && ChosenNewsgroups.Count < NewsgroupCategoryLimit &&
                   !Loading;
        }

        private void AddNewsgroupsCommand() {
            // Adds in selection order and skips items already chosen. For example, with 28 chosen
            // and 5 new items selected, two are added and the loop breaks at 30.
            foreach (var newsgroup in SelectedOriginalNewsgroups) {
                if (!ChosenNewsgroups.Contains(newsgroup)) {
                    ChosenNewsgroups.Add(newsgroup);
                }

                if (ChosenNewsgroups.Count >= NewsgroupCategoryLimit) {
                    break;
                }
            }
        }

        private bool CanSave() {
            // All three conditions must hold; an empty name, an empty chosen list or a pending
            // load disables Save.
            return !string.IsNullOrEmpty(CategoryName) && ChosenNewsgroups.Count > 0 && !Loading;
        }

        private void SaveCommandExecute() {
            var parameters = new System.Collections.Generic.Dictionary<string, object>();
            parameters["name"] = CategoryName;
            // Real names are sent, not the abbreviated display names.
            parameters["newsgroups"] = ChosenNewsgroups.Select(chosenNewsgroup => chosenNewsgroup.RealName).ToList();

            var connection = _kernel.Get<Selberex.Protocol.ProtocolConnection>();
            // Saving has no change notification and is cleared in both callbacks.
            Saving = true;
            connection.QueueRequest(
                new Selberex.Protocol.ProtocolRequest("browse", "add_or_replace_newsgroup_category", parameters,
                    Selberex.Protocol.ProtocolRequest.RequestPriority.PriorityHigh),
                delegate {
                    Saving = false;
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(
                        new Selberex.Messages.CloseCategoryWindowMessage());
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(
                        new Selberex.Messages.ReloadCategoriesMessage());
                },
                delegate(Selberex.Protocol.ProtocolConnection.ProtocolConnectionError error, string message,
                    Selberex.Protocol.ProtocolResponse response) {
                    // On failure the window stays open and an error message is broadcast with the
                    // connection's message text.
                    Saving = false;
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(
                        new Selberex.Messages.ErrorMessage("Failed to save category.",
                            "The category was not saved. Please try again later.", message));
                });
        }
    }
}
