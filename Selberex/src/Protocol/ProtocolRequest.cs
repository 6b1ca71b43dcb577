/*
 * Fixed description of one backend call: a service, a method, optional parameters and a priority.
 * All fields are set once in the constructor and exposed read-only.
 */
using System.Collections.Generic;

namespace Selberex.Protocol
{
	public class ProtocolRequest
	{
		/// <summary>
		/// The numbers run opposite to rank: PriorityHigh is 1 and PriorityLow is 3.
		/// </summary>
		public enum RequestPriority
		{
// ReSharper disable once UnusedMember.Global

			PriorityLow = 3,
			PriorityNormal = 2,
			PriorityHigh = 1
		}

		private readonly string _method;
		private readonly IDictionary<string, object> _parameters;
		private readonly RequestPriority _requestPriority;
		private readonly string _service;

		/// <summary>
		/// Without arguments, parameters stays null rather than an empty dictionary, and the
		/// priority is normal.
		/// </summary>
		public ProtocolRequest(string service, string method, IDictionary<string, object> parameters = null,
			RequestPriority requestPriority = RequestPriority.PriorityNormal)
		{
			_service = service;
			_method = method;
			_parameters = parameters;
			_requestPriority = requestPriority;
		}

		public string Service
		{
			get { return _service; }
		}

		public RequestPriority Priority
		{
			get { return _requestPriority; }
		}

		public IDictionary<string, object> Parameters
		{
			get { return _parameters; }
		}

		public string Method
		{
			get { return _method; }
		}
	}
}
