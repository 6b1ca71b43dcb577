using System.Windows.Controls;

namespace Selberex.Sidebar
{
    /// <summary>
    /// A sidebar page that only shows a message.
    /// </summary>
    public partial class MessageSidebarPage : Page
    {
        public MessageSidebarPage(string title, string message)
        {
            InitializeComponent();
            Title = title;
            messageTextBlock.Text = message;
        }
    }
}
