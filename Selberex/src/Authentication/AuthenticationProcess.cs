/*
 * Logs a user in over the shared protocol connection, first fetching an access token when the
 * preferences say one is needed. StartAuthentication stores the caller's success and failure
 * callbacks, then either queues a request_access_token request or goes straight to Login. After a
 * token arrives it is saved to the preferences before the set_user request is queued. A successful
 * set_user records the user and broadcasts a LoggedInMessage before the success callback runs.
 * Both requests share one Failure handler, which turns the error into an authentication exception.
 * The stored callbacks must be set before any response arrives, so StartAuthentication is the only
 * entry point.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight.Messaging;
using Selberex.Messages;
using Selberex.Preferences;
using Selberex.Protocol;
using Ninject;

namespace Selberex.Authentication
{
    public class AuthenticationProcess
    {
        /// <summary>
        /// Members take the implicit values 0 through 4 in declaration order, which Failure relies
        /// on when it casts the server's numeric reason.
        /// </summary>
        public enum AuthError
        {
            Valid,
            InvalidCredentials,
            NoQuota,
            Disabled,
            Unknown
        }

        private readonly string _password;
        private readonly string _username;
        private FailureDelegate _failureDelegate;
        private SuccessDelegate _successDelegate;

        public AuthenticationProcess(string username, string password)
        {
            _username = username;
            // A leading "fst" prefix is removed whatever its case, so "FSTalice" becomes "alice".
            // The username must not be null here.
            if (_username.ToLower().StartsWith("fst"))
                _username = _username.Substring(3);
            _password = password;
        }

        public void StartAuthentication(SuccessDelegate successDelegate, FailureDelegate failureDelegate)
        {
            _successDelegate = successDelegate;
            _failureDelegate = failureDelegate;

            if (Preferences.Preferences.Instance.NeedsAccessToken)
            {
                var connection = App.Kernel.Get<ProtocolConnection>();
                connection.QueueRequest(
                    new ProtocolRequest("auth", "request_access_token", new Dictionary<string, object>
                                                                            {{"username", _username}, {"password", _password}},
                                        ProtocolRequest.RequestPriority.PriorityNormal), FetchedRequestToken, Failure,
                    300*1000);
            }
            else
            {
                Login(_username, _password);
            }
        }

        private void FetchedRequestToken(ProtocolResponse response)
        {
            // The token is saved to the shared preferences, and the login request is queued only
            // after the token request has succeeded.
            string accessToken = response.Parameter["access_token"];
            Preferences.Preferences.Instance.AccessToken = accessToken;
            Login(_username, _password);
        }

        private void Login(string username, string password)
        {
            var connection = App.Kernel.Get<ProtocolConnection>();
            connection.QueueRequest(
                new ProtocolRequest("auth", "set_user",
                                    new Dictionary<string, object> {{"username", username}, {"password", password}},
                                    ProtocolRequest.RequestPriority.PriorityNormal), LoggedIn, Failure, 300*1000);
        }

        private void LoggedIn(ProtocolResponse response)
        {
            // Stores the prefix-stripped name kept by the constructor.
            Preferences.Preferences.Instance.AuthenticatedUser = _username;
            Messenger.Default.Send(new LoggedInMessage());
            _successDelegate();
        }

        private void Failure(ProtocolConnection.ProtocolConnectionError error, string message,
                             ProtocolResponse response)
        {
            if (response != null && response.Parameter != null && response.Parameter.ContainsKey("invalid_reason"))
            {
                // The server's reason is cast by numeric value, so a reason of 2 becomes NoQuota.
                _failureDelegate(new AuthenticationAuthException((AuthError) response.Parameter["invalid_reason"]));
            }
            else
            {
                // Used whenever the response carries no invalid_reason, including when there is no
                // response at all.
                _failureDelegate(new AuthenticationProtocolException(error, message));
            }
        }

        public delegate void FailureDelegate(AuthenticationException authenticationException);

        public delegate void SuccessDelegate();
    }
}
