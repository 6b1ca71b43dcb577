/*
 * Exception carrying an authentication error value from the authentication process; ToString
 * renders it as "Auth Error:" followed by that value's string form.
 */
namespace Selberex.Authentication
{
    public class AuthenticationAuthException : AuthenticationException
    {
        public AuthenticationAuthException(AuthenticationProcess.AuthError authError)
        {
            this.AuthError = authError;
        }

        public AuthenticationProcess.AuthError AuthError { get; set; }

        public override string ToString()
        {
            return string.Format("Auth Error: {0}", AuthError.ToString());
        }
    }
}
