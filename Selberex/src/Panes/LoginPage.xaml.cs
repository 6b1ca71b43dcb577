/*
 * Signs the user in from the page's name and password fields and reports the outcome. A click
 * disables the login button and starts an AuthenticationProcess with Success and Failure as
 * callbacks, and both callbacks re-enable the button. Success raises LoggedIn. Failure picks a
 * title and description for the error and sends them, with the exception text, as an ErrorMessage
 * through the default Messenger.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using Selberex.Authentication;
using Selberex.Messages;
using Selberex.Resources;

namespace Selberex.Panes
{
    /// <summary>
    /// Asks for user name and password and signs in through AuthenticationProcess.
    /// </summary>
    public partial class LoginPage : Page
    {
        /// <summary>
        /// Raised only after a sign-in succeeded; a failure never raises it.
        /// </summary>
        public event EventHandler LoggedIn;

        public LoginPage()
        {
            InitializeComponent();
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled until the daemon answers, so one sign-in runs at a time.
            loginButton.IsEnabled = false;
            // The fields are read at click time, so later edits do not affect this attempt.
            new AuthenticationProcess(usernameTextBox.Text, passwordBox.Password).StartAuthentication(Success, Failure);
        }

        private void Success()
        {
            loginButton.IsEnabled = true;
            if (LoggedIn != null)
            {
                LoggedIn(this, EventArgs.Empty);
            }
        }

        private void Failure(AuthenticationException exception)
        {
            loginButton.IsEnabled = true;

            // These texts stay in place for any failure that is not an
            // AuthenticationAuthException.
            string title = Strings.LoginPage_ShowError_TryRestart_Title;
            string description = Strings.LoginPage_ShowError_TryRestart_Description;
            var authException = exception as AuthenticationAuthException;
            if (authException != null)
            {
                switch (authException.AuthError)
                {
                    case AuthenticationProcess.AuthError.InvalidCredentials:
                        title = Strings.LoginPage_ShowError_InvalidCredentials_Title;
                        description = Strings.LoginPage_ShowError_InvalidCredentials_Description;
                        break;
                    case AuthenticationProcess.AuthError.NoQuota:
                        title = Strings.LoginPage_ShowError_DownloadQuota_Title;
                        description = Strings.LoginPage_ShowError_DownloadQuota_Description;
                        break;
                    case AuthenticationProcess.AuthError.Disabled:
                        title = Strings.LoginPage_ShowError_AccountDisabled_Title;
                        description = Strings.LoginPage_ShowError_AccountDisabled_Description;
                        break;
                    // Any other AuthError value falls back to the unknown-error texts rather than
                    // the restart ones.
                    default:
                        title = Strings.LoginPage_ShowError_UnknownError_Title;
                        description = Strings.LoginPage_ShowError_UnknownError_Description;
                        break;
                }
            }

            // The full exception text goes along as the third argument, so the details travel
            // beside the short title and description.
            Messenger.Default.Send(new ErrorMessage(title, description, exception.ToString()));
        }
    }
}
