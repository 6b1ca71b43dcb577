using GalaSoft.MvvmLight;
using System.Windows;

namespace Selberex.Messages
{
	/// <summary>
	/// Simple message that controls visibility of the sidebar. Used by individual pages.
	/// </summary>
	class SidebarVisibilityMessage
	{
		/// <summary>
		/// Sent by pages to show or hide the sidebar.
		/// </summary>
		public SidebarVisibilityMessage(Visibility visibility)
		{
			Visibility = visibility;
		}

		public Visibility Visibility { get; set; }
	}
}
