/*
 * Exercises the JSON protocol layer in both directions. JsonRequestGenerator builds request bytes
 * from a ProtocolRequest and an access token. JsonRequestParser reads a response stream into a
 * ProtocolResponse. The status object's numeric or named code maps to ProtocolStatus, and the
 * response object is read through Parameter. Bodies that cannot be read in that shape give null.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using Selberex.Protocol;
using Xunit;

namespace Selberex.Tests
{
    public class ProtocolTests
    {
        private static ProtocolResponse Parse(string body)
        {
            // The body is wrapped in a UTF-8 stream because the parser takes a stream, not a
            // string.
            return new JsonRequestParser().ParseResponse(new MemoryStream(Encoding.UTF8.GetBytes(body)));
        }

        [Fact]
        public void RequestBodyCarriesMethodTokenAndParameters()
        {
            var generator = new JsonRequestGenerator();
            var withParameters = JObject.Parse(Encoding.UTF8.GetString(generator.GenerateRequest(
                new ProtocolRequest("auth", "set_user", new Dictionary<string, object> { { "username", "u" } }), "tok")));
            Assert.Equal("set_user", (string)withParameters["method"]);
            Assert.Equal("tok", (string)withParameters["access_token"]);
            Assert.Equal("u", (string)withParameters["parameters"]["username"]);

            var withoutParameters = JObject.Parse(Encoding.UTF8.GetString(generator.GenerateRequest(
                new ProtocolRequest("daemon", "ping"), null)));
            // The access_token key is written even when the token is null. Only the parameters key
            // is left out when the request has none.
            Assert.True(withoutParameters.ContainsKey("access_token"));
            Assert.False(withoutParameters.ContainsKey("parameters"));
        }

        [Fact]
        public void SuccessResponseGivesItsValues()
        {
            var response = Parse("{\"status\":{\"status\":0,\"error_message\":null},\"response\":{\"pong\":true,\"pid\":42}}");
            Assert.Equal(ProtocolResponse.ProtocolStatus.Success, response.Status);
            // Parameter values convert implicitly to bool and long, so the JSON number 42 is read
            // here as a long.
            bool pong = response.Parameter["pong"];
            long pid = response.Parameter["pid"];
            Assert.True(pong);
            Assert.Equal(42, pid);
        }

        [Fact]
        public void FailureKeepsItsMessageAndResponse()
        {
            var response = Parse("{\"status\":{\"status\":1,\"error_message\":\"refused\"},\"response\":{\"invalid_reason\":2}}");
            Assert.Equal(ProtocolResponse.ProtocolStatus.Failure, response.Status);
            Assert.Equal("refused", response.ErrorMessage);
            // A failed status still leaves the response object's fields readable alongside the
            // error message.
            Assert.Equal(2, (int)response.Parameter["invalid_reason"]);
        }

        [Fact]
        public void StatusMayBeGivenByName()
        {
            // The lower-case name still matches AuthorizationFailure, so matching a status by name
            // ignores case.
            var response = Parse("{\"status\":{\"status\":\"authorizationfailure\",\"error_message\":null},\"response\":{}}");
            Assert.Equal(ProtocolResponse.ProtocolStatus.AuthorizationFailure, response.Status);
        }

        [Fact]
        public void UnreadableBodyGivesNull()
        {
            // Empty text, non-JSON text and JSON with no status object each give null rather than
            // an exception.
            Assert.Null(Parse(""));
            Assert.Null(Parse("<html>busy</html>"));
            Assert.Null(Parse("{\"response\":{}}"));
        }
    }
}
