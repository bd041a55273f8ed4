/*
 * Calls ApiClient against a local server reached through the configured base URLs, and blocks on
 * each result with .Result. The web API tests check the body's JSON. The token tests check how
 * TokenValidationAsync maps answers to isBlocked and reason. One test runs the client in a second
 * AppDomain with its own config file, so a dead URL can be used without changing this domain's
 * settings.
 */
using GarmeBex.Handshake;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using static GarmeBex.Handshake.ApiEntity;

namespace GarmeBex.Tests
{
    // Against the stand-in server (stubs/server.py), which the README's test command starts.
    public class ApiClientTests
    {
        private static JObject Post(string serviceName, object data, MethodType method, string token = "")
        {
            // JObject.Parse throws on the empty string that PostToApi returns on failure, so a
            // failed call fails the test here.
            return JObject.Parse(ApiClient.PostToApi(ResponseType.ApplicationJson, serviceName, data, method, "", token).Result);
        }

        [Fact]
        public void WebApiCallReturnsTheServersBody()
        {
            // The non-empty token goes out as a Bearer Authorization header.
            var found = Post(ApiNames.getDscDatabyPID, new GetPIDData { applicationNo = "100201", downloadKey = "K7Q2-19XZ" }, MethodType.POST, "token");
            Assert.Equal(ResponseStatus.Success, (int)found["Status"]);
            Assert.Equal("Asha Verma", found["Data"].ToObject<AppDetailRes>().FullName);
            // The empty response type is replaced with JSON. The server answers this version with
            // Failure status.
            string version = ApiClient.PostToApi("", ApiNames.checkUtilityversion, null, MethodType.GET, "?version=1.0").Result;
            Assert.Equal(ResponseStatus.Failure, JObject.Parse(version).ToObject<ResponseEntity>().Status);
            // The server names the method in its title, which shows that the PUT and DELETE
            // branches each send their own verb even with an empty body.
            Assert.Contains("PUT", (string)Post(ApiNames.saveCSRRequest, null, MethodType.PUT)["title"]);
            Assert.Contains("DELETE", (string)Post(ApiNames.saveCSRRequest, null, MethodType.DELETE)["title"]);
        }

        [Fact]
        public void FormUrlEncodedPostSendsTheKeyValuePairs()
        {
            // These pairs become the form body. The null jsonData is not used on this path.
            var csr = new[] { new KeyValuePair<string, string>("ApplicationNumber", "100201"), new KeyValuePair<string, string>("CSR", "MIIBCSR") };
            // The named argument leaves queryString and token at their defaults.
            string body = ApiClient.PostToApi(ResponseType.ApplicationUrlEncoded, ApiNames.saveCSRRequest, null, MethodType.POST, keyValuePair: csr).Result;
            Assert.Equal(ResponseStatus.Success, (int)JObject.Parse(body)["Status"]);
        }

        /// <summary>
        /// Deriving from MarshalByRefObject makes Call run inside the other domain, where
        /// ConfigurationManager reads that domain's config file.
        /// </summary>
        public class ServerDown : MarshalByRefObject
        {
            public string Call()
            {
                return ApiClient.PostToApi("", ApiNames.checkUtilityversion, null, MethodType.GET).Result;
            }
        }

        [Fact]
        public void ServerDownGivesEmptyString()
        {
            string config = Path.GetTempFileName();
            // Points WebApiURL at loopback port 9, where the test expects the connection to fail.
            File.WriteAllText(config, "<configuration><appSettings><add key=\"WebApiURL\" value=\"http://127.0.0.1:9/api/\" /></appSettings></configuration>");
            var domain = AppDomain.CreateDomain("down", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            var down = (ServerDown)domain.CreateInstanceAndUnwrap(typeof(ServerDown).Assembly.FullName, typeof(ServerDown).FullName);
            // The connection error is caught inside PostToApi and comes back as an empty string.
            Assert.Equal("", down.Call());
            AppDomain.Unload(domain);
        }

        [Fact]
        public void TokenComplianceReturnsTheServersAnswer()
        {
            // The server rejects this serial number, and the response's reason carries its
            // message.
            var answer = ApiClient.TokenValidationAsync(new TokenVerifyRequestModel { tokenModel = "HS2003", tokenManufacturer = "HS", tokenSerialNo = "BLK-0001" }).Result;
            Assert.True(answer.isBlocked);
            Assert.Equal("This token model is no longer allowed", answer.reason);
        }

        [Fact]
        public void FieldErrorsAreJoinedInOrder()
        {
            // Only the manufacturer is set, so serial number and model fail. Their messages are
            // joined in the order serial number, then model.
            var answer = ApiClient.TokenValidationAsync(new TokenVerifyRequestModel { tokenManufacturer = "HS" }).Result;
            Assert.True(answer.isBlocked);
            Assert.Equal("The TokenSerialNo field is required. | The TokenModel field is required.", answer.reason);
        }

        [Fact]
        public void BadRequestWithoutFieldErrorsGivesNull()
        {
            // A null request is serialized as "null". The error reply has no field messages, so
            // the method falls through to null.
            Assert.Null(ApiClient.TokenValidationAsync(null).Result);
        }
    }
}
