using System.Collections.ObjectModel;
using Selberex.Preferences;

namespace Selberex.Util {
	internal class SavedSearchHandler {
		private readonly int _maximumRememberedSearches;

		public ObservableCollection<string> SavedSearches {
			get { return _savedSearches; }
		}

		private readonly ObservableCollection<string> _savedSearches = new ObservableCollection<string>();

		public SavedSearchHandler(int maximumRememberedSearches = 20) {
			_maximumRememberedSearches = maximumRememberedSearches;
			// load saved searches
			foreach (var savedSearch in Preferences.Preferences.Instance.SavedSearches) {
				_savedSearches.Add(savedSearch);
				// Loading stops once the maximum is reached; with 20 the list holds 20.
				if (_savedSearches.Count >= _maximumRememberedSearches) {
					break;
				}
			}
		}

		public void AddSearch(string search) {
			if (string.IsNullOrWhiteSpace(search)) {
				return;
			}

			// A repeated search moves to the top instead of appearing twice.
			if (_savedSearches.Contains(search)) {
				// remove so it can be added back in the beginning
				_savedSearches.Remove(search);
			}

			// add to top of list
			_savedSearches.Insert(0, search);
			// Each insert grows the list by at most one, so removing a single oldest entry keeps
			// it within the maximum.
			if (_savedSearches.Count > _maximumRememberedSearches) {
				// remove old
				_savedSearches.RemoveAt(_savedSearches.Count - 1);
			}

			// save to prefs
			Preferences.Preferences.Instance.SavedSearches = _savedSearches;
		}

		public void Clear() {
			_savedSearches.Clear();
			Preferences.Preferences.Instance.SavedSearches = _savedSearches;
		}
	}
}
