using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Selberex.Sidebar
{
    /// <summary>
    /// A pane's view model that has pages for the main window's sidebar.
    /// </summary>
    public interface ISidebarProvider
    {
        ObservableCollection<Page> SidebarPages { get; }
    }
}
