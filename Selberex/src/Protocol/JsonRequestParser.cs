/*
 * Turns a response stream of JSON into a ProtocolResponse. The whole stream is read as text,
 * deserialized into the nested classes below, and the status code, error message and response
 * dictionary are copied out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Selberex.Protocol
{
    public class JsonRequestParser : IRequestParser
    {
        #region Implementation of IRequestParser

        /// <summary>
        /// An IOException is turned into a Failure response; a body that is not JSON or has no
        /// "status" object gives null.
        /// </summary>
        public ProtocolResponse ParseResponse(Stream stream)
        {
            try
            {
                var reader = new StreamReader(stream);
                var json = reader.ReadToEnd();
                var jsonResponse = JsonConvert.DeserializeObject<JsonProtocolResponse>(json);
                // Json.NET returns null for an empty body, and a body without a "status" object
                // leaves Status null; both give a null result.
                if (jsonResponse == null || jsonResponse.Status == null)
                {
                    return null;
                }
                return new ProtocolResponse(jsonResponse.Status.Status, jsonResponse.Status.ErrorMessage, jsonResponse.Response);
            }
            catch (IOException ex)
            {
                return new ProtocolResponse(ProtocolResponse.ProtocolStatus.Failure, ex.Message, null);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Maps the top-level object: "response" holds the reply parameters and "status" holds the
        /// outcome.
        /// </summary>
        class JsonProtocolResponse
        {
            [JsonProperty("response")]
            public IDictionary<string, Object> Response { get; set; }
            [JsonProperty("status")]
            public JsonProtocolStatus Status { get; set; }
        }

        class JsonProtocolStatus
        {
            /// <summary>
            /// Json.NET reads this enum from its member name or its number.
            /// </summary>
            [JsonProperty("status")]
            public ProtocolResponse.ProtocolStatus Status { get; set; }
            [JsonProperty("error_message")]
            public string ErrorMessage { get; set; }
        }
    }
}
