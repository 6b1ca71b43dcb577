/*
 * A filegroup row for search results. It overrides the base Inlines, which is always null, to
 * build inlines from the subject and the search string, but only when that string is non-null.
 */
using System.Collections.Generic;
using System.Windows.Documents;
using Selberex.Models;
using Selberex.Panes;
using Selberex.Util;

namespace Selberex.Search {
	public class SearchFilegroupDataGridItem : FilegroupDataGridItem {
		public SearchFilegroupDataGridItem(Filegroup filegroup) : base(filegroup) {
		}

		public string SearchString { get; set; }

		public override IEnumerable<Inline> Inlines {
			get {
				if (SearchString == null) {
					return null;
				}

				var ig = new InlinesGenerator(Subject, SearchString);
				return ig.Generate();
			}
		}
	}
}
