/*
 * An immutable result of a protocol request. It holds a status, an error message and a dictionary
 * of named dynamic values, all set once in the constructor and exposed through read-only
 * properties.
 */
namespace Selberex.Protocol
{
    using System;
    using System.Collections.Generic;

    public class ProtocolResponse
    {
        /// <summary>
        /// Success is pinned to 0, so a default status value reads as Success; the other members
        /// follow in declaration order from 1.
        /// </summary>
        public enum ProtocolStatus
        {
            Success = 0,

            Failure,

            Exception,

            MethodNotFound,

            AuthorizationFailure,

            NoCurrentUserSet,

            NoInternetConnection,
        }

        private readonly String _errorMessage;

        private readonly IDictionary<string, dynamic> _parameter;

        private readonly ProtocolStatus _status;

        public ProtocolResponse(ProtocolStatus status, String errorMessage, IDictionary<string, dynamic> parameter)
        {
            _status = status;
            _errorMessage = errorMessage;
            // The dictionary reference is stored as given, so later changes the caller makes to it
            // show through Parameter.
            _parameter = parameter;
        }

        public IDictionary<String, dynamic> Parameter
        {
            get { return _parameter; }
        }

        public String ErrorMessage
        {
            get { return _errorMessage; }
        }

        public ProtocolStatus Status
        {
            get { return _status; }
        }
    }
}
