/*
 * Turns a protocol request into UTF-8 JSON bytes by copying its method and parameters, together
 * with the access token, into a private object whose attributes fix the JSON key names.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace Selberex.Protocol {
	class JsonRequestGenerator : IRequestGenerator {
		public byte[] GenerateRequest(ProtocolRequest request, string accessToken) {
			var jsonRequest = new JsonRequest(request.Method, accessToken, request.Parameters);
			
			var requestSerialized = JsonConvert.SerializeObject(jsonRequest);

			return Encoding.UTF8.GetBytes(requestSerialized);
		}

		/// <summary>
		/// Immutable carrier that exists only to be serialized.
		/// </summary>
		private class JsonRequest {
			public JsonRequest(string method, string accessToken, IDictionary<string, object> parameters) {
				_method = method;
				_accessToken = accessToken;
				_parameters = parameters;
			}

			private readonly string _accessToken;

			private readonly string _method;

			[JsonProperty("method")]
			public string Method {
				get { return _method; }
			}

			[JsonProperty("access_token")]
			public string AccessToken {
				get { return _accessToken; }
			}

			private readonly IDictionary<string, object> _parameters;

			/// <summary>
			/// Parameters are left out of the JSON when null, whereas a null method or token is
			/// still written, since that is Json.NET's default.
			/// </summary>
			[JsonProperty("parameters", NullValueHandling = NullValueHandling.Ignore)]
			public IDictionary<string, object> Parameters {
				get { return _parameters; }
			}
		}
	}
}
