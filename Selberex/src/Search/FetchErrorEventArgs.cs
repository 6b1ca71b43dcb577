/*
 * Event data for a failed fetch: the connection error kind, a message, and the response that came
 * with it.
 */
using System;
using Selberex.Protocol;

namespace Selberex.Search
{
	public class FetchErrorEventArgs : EventArgs
	{
		public FetchErrorEventArgs(ProtocolConnection.ProtocolConnectionError error, string message,
			ProtocolResponse response)
		{
			Error = error;
			Message = message;
			Response = response;
		}

		public ProtocolConnection.ProtocolConnectionError Error { get; set; }

		public string Message { get; set; }

		public ProtocolResponse Response { get; set; }
	}
}
