/*
 * Sends HTTP requests to two configured web APIs and returns what they answer. PostToApi builds
 * one request from a service path, a method and a body, and returns the raw response text, or an
 * empty string on any exception. TokenValidationAsync posts token details to a fixed endpoint and
 * turns either a success body or a field-error body into a TokenVerifyResponseModel. Both read
 * their base address from AppSettings on every call and create a new HttpClient for each request.
 * No state is kept between calls except the process-wide security protocol setting.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using static GarmeBex.Handshake.ApiEntity;
using Newtonsoft.Json; // For JSON serialization/deserialization

namespace GarmeBex.Handshake
{

    public class ApiClient
    {
        /// <summary>
        /// Returns the response body as text for every status code, so a 404 or 500 page comes back
        /// like a success body and the caller has to tell them apart.
        /// </summary>
        public static async Task<string> PostToApi(string responseType, string serviceName, object jsonData, MethodType methodType, string queryString = "", string token = "", KeyValuePair<string, string>[] keyValuePair = null)
        {


            string responseBody = string.Empty;

            try
            {
                // A missing WebApiURL setting makes new Uri throw below, and the catch turns that
                // into an empty result.
                string baseUrl = System.Configuration.ConfigurationManager.AppSettings["WebApiURL"];
                if (string.IsNullOrEmpty(responseType))
                {
                    responseType = ResponseType.ApplicationJson;
                }
                using (var client = new HttpClient())
                {
                    // ServicePointManager.SecurityProtocol is static, so this change applies to
                    // every later connection in the process, not only this client.
                    if (ServicePointManager.SecurityProtocol == (SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls))
                    {
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    }
                    HttpResponseMessage response = null;

                    client.Timeout = TimeSpan.FromMinutes(20);
                    // serviceName is resolved against this BaseAddress, so a base of ".../api"
                    // without a trailing slash drops "api" when "Application/CheckVersion" is
                    // appended.
                    client.BaseAddress = new Uri(baseUrl);
                    client.DefaultRequestHeaders.Accept.Clear();

                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(responseType));


                    if (!string.IsNullOrEmpty(token))
                    {
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    }


                    // A null jsonData gives an empty body string, which the non-form branches
                    // still send as content.
                    var requestJson = jsonData != null ? JsonConvert.SerializeObject(jsonData) : "";

                    if (methodType == MethodType.GET)
                    {
                        // queryString is appended as is, so it must include its own leading "?";
                        // jsonData is not sent on GET.
                        response = client.GetAsync(serviceName + queryString).Result;
                    }
                    else if (methodType == MethodType.POST)
                    {
                        // Only this branch uses keyValuePair, and it ignores jsonData; a null
                        // array throws here and the caller gets an empty string.
                        if (responseType == ResponseType.ApplicationUrlEncoded)
                        {
                            response = await client.PostAsync(serviceName, new FormUrlEncodedContent(keyValuePair));
                        }
                        else
                        {
                            // The body's content type is the same value as the Accept header, so
                            // XML requested here means JSON text labelled as XML.
                            var content = new StringContent(requestJson, Encoding.UTF8, responseType);
                            response = client.PostAsync(serviceName, content).Result;
                        }
                    }
                    else if (methodType == MethodType.DELETE)
                    {
                        var request = new HttpRequestMessage();
                        request.Method = HttpMethod.Delete;
                        request.Content = new StringContent(requestJson, Encoding.UTF8, responseType);
                        // The URI is joined by plain concatenation, so baseUrl must end with "/"
                        // and serviceName must not start with one.
                        request.RequestUri = new Uri(baseUrl + serviceName);
                        response = client.SendAsync(request).Result;
                    }
                    else
                    {
                        var content = new StringContent(requestJson, Encoding.UTF8, responseType);
                        response = client.PutAsync(serviceName, content).Result;
                    }
                    responseBody = response.Content.ReadAsStringAsync().Result;



                }
            }
            catch (Exception)
            {
                // Timeouts, connection failures and bad settings all end here, so an empty string
                // is the single failure signal.
                responseBody = String.Empty;
            }

            return responseBody;

        }





        /// <summary>
        /// Returns null when the setting is blank, on any exception, on an empty success body, and
        /// on an error body without usable field errors, so null does not by itself mean the token
        /// is allowed.
        /// </summary>
        public static async Task<TokenVerifyResponseModel> TokenValidationAsync(TokenVerifyRequestModel request)
        {
            try
            {
                string baseUrl = System.Configuration.ConfigurationManager.AppSettings["CoreApiURL"] ?? "https://core-api.example/api/";
                // Because of the ?? fallback above, this only triggers when the setting exists but
                // is empty or whitespace.
                if (string.IsNullOrWhiteSpace(baseUrl))
                    return null;
                // Joined by interpolation, so the base must end with "/".
                string url = $"{baseUrl}Public/validate-token-compliance";

                // Convert request to JSON
                var json = JsonConvert.SerializeObject(request);

                var client = new HttpClient();
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var httpRequest = new HttpRequestMessage(HttpMethod.Post, url);
                httpRequest.Content = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = await client.SendAsync(httpRequest);
                string content = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    if (string.IsNullOrWhiteSpace(content))
                        return null;

                    return JsonConvert.DeserializeObject<TokenVerifyResponseModel>(content);
                }

                else
                {
                    if (!string.IsNullOrWhiteSpace(content))
                    {
                        // Field errors are read from the errors object of a problem-details body;
                        // title, status and detail are not used.
                        var error = JsonConvert.DeserializeObject<TokenErrorResponseModel>(content);

                        if (error?.errors != null)
                        {
                            var reasons = new List<string>();

                            // Takes only the first message per field, in the order serial number,
                            // manufacturer, model; for example ["Serial blocked"] for the serial
                            // and ["Model blocked"] for the model give reason "Serial blocked |
                            // Model blocked".
                            if (error.errors.TokenSerialNo?.Count > 0)
                                reasons.Add(error.errors.TokenSerialNo[0]);

                            if (error.errors.TokenManufacturer?.Count > 0)
                                reasons.Add(error.errors.TokenManufacturer[0]);

                            if (error.errors.TokenModel?.Count > 0)
                                reasons.Add(error.errors.TokenModel[0]);

                            if (reasons.Count > 0)
                            {
                                // Any field error is reported as blocked, whatever the status code
                                // was.
                                return new TokenVerifyResponseModel
                                {
                                    isBlocked = true,
                                    reason = string.Join(" | ", reasons)
                                };
                            }
                        }
                    }


                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }

        }


    }
}
