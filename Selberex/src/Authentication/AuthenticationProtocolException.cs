/*
 * Exception wrapping a protocol connection error value together with a message text; ToString
 * joins them as "Protocol Error:", the error, a vertical bar, then the message.
 */
using Selberex.Protocol;

namespace Selberex.Authentication
{
    public class AuthenticationProtocolException : AuthenticationException
    {
        public AuthenticationProtocolException(ProtocolConnection.ProtocolConnectionError error, string errorMessage)
        {
            this.Error = error;
            this.ErrorMessage = errorMessage;
        }

        public ProtocolConnection.ProtocolConnectionError Error { get; set; }
        public string ErrorMessage { get; set; }

        public override string ToString()
        {
            return string.Format("Protocol Error: {0}|{1}", Error.ToString(), ErrorMessage);
        }
    }
}
