/*
 * Hosts the comments sidebar, giving its view model a back-reference to the page and binding it
 * before the XAML loads.
 */
using System.Windows;
using System.Windows.Controls;

namespace Selberex.Sidebar {
    public partial class CommentsSidebarPage : Page {
        public CommentsSidebarPage(CommentsSidebarViewModel commentsSidebarViewModel) {
            commentsSidebarViewModel.View = this;
            DataContext = commentsSidebarViewModel;
            InitializeComponent();
        }
    }
}
