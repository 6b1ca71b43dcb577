/*
 * Event data for one fetched page of results.
 */
using System;
using System.Collections.Generic;
using Selberex.Panes;
using Selberex.Protocol;

namespace Selberex.Search
{
	public class FetchedResultsEventArgs : EventArgs
	{
		/// <summary>
		/// Start and rows give the page window; moreToLoad says whether further pages exist.
		/// </summary>
		public FetchedResultsEventArgs(IEnumerable<IDataGridItem> results, bool moreToLoad, int start, int rows, ProtocolResponse response)
		{
			Results = results;
			MoreToLoad = moreToLoad;
			Start = start;
			Rows = rows;
			Response = response;
		}

		public IEnumerable<IDataGridItem> Results { get; set; }

		public bool MoreToLoad { get; set; }

		public int Start { get; set; }

		public int Rows { get; set; }

		public ProtocolResponse Response { get; set; }
	}
}
