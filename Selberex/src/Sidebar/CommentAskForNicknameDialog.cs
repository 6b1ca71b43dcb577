/*
 * A nickname prompt. The view model holds the typed text, the confirm button copies it into
 * Nickname and closes with a true result, and cancel closes with false and leaves Nickname
 * untouched.
 */
namespace Selberex.Sidebar
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for CommentAskForNicknameDialog.xaml
    /// </summary>
    public partial class CommentAskForNicknameDialog : Window
    {
        public string Nickname { get; set; }

        public CommentAskForNicknameDialog()
        {
            this.DataContext = new CommentAskForNicknameViewModel();
            this.InitializeComponent();
        }

        private void UseNicknameButton_Click(object sender, RoutedEventArgs e)
        {
            CommentAskForNicknameViewModel viewModel = (CommentAskForNicknameViewModel)this.DataContext;
            this.Nickname = viewModel.Nickname;
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return this value.
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
