/*
 * Message that carries one WPF page to show in the sidebar.
 */
using System.Windows.Controls;

namespace Selberex.Messages
{
	class ShowSidebarPageMessage
	{
		public ShowSidebarPageMessage(System.Windows.Controls.Page page)
		{
			Page = page;
		}

		public Page Page { get; set; }
	}
}
