/*
 * Supplies the sidebar pages for whichever grid item is selected. The collection starts with a
 * single prompt page. Each RenewSidebarPages call clears it and refills it: nothing for null,
 * comments then details pages for a file group item, and the prompt again for any other item.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Selberex.Resources;
using Selberex.Sidebar;
using Ninject;

namespace Selberex.Panes
{
    class SidebarPageHandler : ISidebarProvider
    {
        private readonly IKernel _kernel;
        public ObservableCollection<Page> SidebarPages
        {
            get { return _sidebarPages; }
        }

        private readonly ObservableCollection<Page> _sidebarPages = new ObservableCollection<Page>();

        public SidebarPageHandler(IKernel kernel)
        {
            _kernel = kernel;
            _sidebarPages.Add(new MessageSidebarPage("", Strings.Sidebar_SelectDownload));
        }

        public void RenewSidebarPages(IDataGridItem dataGridItem)
        {
            // Clearing first means a null item leaves the sidebar empty rather than showing the
            // prompt.
            _sidebarPages.Clear();

            if (dataGridItem == null)
            {
                return;
            }

            var filegroupDataGridItem = dataGridItem as FilegroupDataGridItem;
            if (filegroupDataGridItem != null)
            {
                _sidebarPages.Add(new CommentsSidebarPage(new CommentsSidebarViewModel(filegroupDataGridItem.Filegroup, _kernel)));
                _sidebarPages.Add(new FilegroupDetailsSidebarPage(new FilegroupDetailsSidebarViewModel(filegroupDataGridItem.Filegroup, _kernel)));
            }
            else
            {
                _sidebarPages.Add(new MessageSidebarPage("", Strings.Sidebar_SelectDownload));
            }
        }
    }
}
