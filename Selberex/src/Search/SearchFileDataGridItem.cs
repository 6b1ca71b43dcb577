/*
 * A file row for search results. When a search string is set, Inlines is built from the subject
 * and that string using InlinesGenerator; otherwise it is null.
 */
using System.Collections.Generic;
using System.Windows.Documents;
using Selberex.Files;
using Selberex.Models;
using Selberex.Util;

namespace Selberex.Search {
	public class SearchFileDataGridItem : FileDataGridItem {
		public SearchFileDataGridItem(Models.File file) : base(file) {
		}

		public string SearchString { get; set; }

		public override IEnumerable<Inline> Inlines {
			get {
				// Only null skips generation, so an empty string still reaches the generator.
				if (SearchString == null) {
					return null;
				}

				var ig = new InlinesGenerator(Subject, SearchString);
				return ig.Generate();
			}
		}
	}
}
