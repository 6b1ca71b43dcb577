/*
 * Message naming a smart search by id. OnEditSmartSearchCommand sends it when that search's edit
 * command runs.
 */
using Selberex.Search;

namespace Selberex.SmartSearch.Messages
{
	public class EditSmartSearchMessage
	{
		public int SmartSearchId { get; set; }

		public EditSmartSearchMessage(int smartSearchId)
		{
			SmartSearchId = smartSearchId;
		}
	}
}
