/*
 * Navigation entry for a saved smart search that creates its page on demand from the stored id and
 * query.
 */
using Selberex.Panes;

namespace Selberex.Navigation
{
	public class SmartSearchNavigationEntry : NavigationEntry
	{
		public SmartSearchNavigationEntry(string name, NavigationGroup navigationGroup, string iconPath,
			int smartSearchId, string query)
			: base(name, navigationGroup, iconPath, CreatePage)
		{
			SmartSearchId = smartSearchId;
			Query = query;
		}

		/// <summary>
		/// Passed to the base constructor as the page factory. The cast assumes the base passes
		/// this entry type back in.
		/// </summary>
		private static object CreatePage(NavigationEntry entry)
		{
			var ssentry = (SmartSearchNavigationEntry) entry;
			// The id and query are read when the page is built, so changes made before then are
			// used.
			return new SmartSearchPage(new SmartSearchPageViewModel(App.Kernel, ssentry.SmartSearchId, ssentry.Query));
		}

		public int SmartSearchId { get; set; }

		public string Query { get; set; }
	}
}
