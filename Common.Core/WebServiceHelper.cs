using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Common.Core.Converters;
using Common.Core.Helpers;
using Newtonsoft.Json;

namespace Common.Core
{
    /// <summary>
    /// Calls the web service at Settings.Url. A method is called as
    /// POST {url}/{METHOD} with the parameters as a JSON body (names as the caller wrote them,
    /// dates as yyyy-MM-ddTHH:mm:ss) and the session in the X-Session header; the reply is 200
    /// with a JSON value, or another status with a plain-text message.
    /// </summary>
    public static class WebServiceHelper
    {
        internal const string SessionHeader = "X-Session";

        internal static readonly HttpClient Client = new HttpClient();

        private static readonly JsonSerializerSettings _parameterSettings = new JsonSerializerSettings
        {
            Converters = { new JsonDateTimeConverter() }
        };

        /// <summary>
        /// The reply deserialized to T, or null when the call or the deserialization fails.
        /// </summary>
        public static Task<T> Execute<T>(string method, object parameters)
        {
            return Execute<T>(Settings.Url, Settings.Session, method, parameters);
        }

        /// <summary>
        /// The reply text (a JSON string unquoted, anything else as sent), or null when the call
        /// fails.
        /// </summary>
        public static Task<string> Execute(string method, object parameters)
        {
            return Execute(Settings.Url, Settings.Session, method, parameters, CancellationToken.None);
        }

        internal static async Task<T> Execute<T>(string serviceUrl, string session, string method, object parameters)
        {
            var reply = await Post(serviceUrl, session, method, jsonContent(parameters), CancellationToken.None);
            if (reply == null)
                return default(T);

            try
            {
                return JsonConvert.DeserializeObject<T>(reply);
            }
            catch (Exception e)
            {
                LogHelper.WriteToLog(method, "Unreadable reply", e.Message);
                return default(T);
            }
        }

        internal static async Task<string> Execute(string serviceUrl, string session, string method, object parameters, CancellationToken cancellation)
        {
            return Unquote(await Post(serviceUrl, session, method, jsonContent(parameters), cancellation));
        }

        /// <summary>
        /// Sends the content to {serviceUrl}/{path}; the reply body on 200, otherwise null (the
        /// failure is logged).
        /// </summary>
        internal static async Task<string> Post(string serviceUrl, string session, string path, HttpContent content, CancellationToken cancellation)
        {
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, serviceUrl + "/" + path) { Content = content })
                {
                    if (!string.IsNullOrEmpty(session))
                        request.Headers.Add(SessionHeader, session);

                    using (var response = await Client.SendAsync(request, cancellation))
                    {
                        var body = await response.Content.ReadAsStringAsync();
                        if (response.StatusCode == HttpStatusCode.OK)
                            return body;

                        LogHelper.WriteToLog(path, "Error " + (int)response.StatusCode, body);
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteToLog(path, "Error", e.Message);
                return null;
            }
        }

        /// <summary>
        /// A JSON string reply is returned as its text, so "17" gives 17 and true gives true.
        /// </summary>
        internal static string Unquote(string reply)
        {
            if (reply == null)
                return null;

            reply = reply.Trim();
            return reply.StartsWith("\"") ? JsonConvert.DeserializeObject<string>(reply) : reply;
        }

        private static HttpContent jsonContent(object parameters)
        {
            return new StringContent(JsonConvert.SerializeObject(parameters, _parameterSettings), Encoding.UTF8, "application/json");
        }
    }
}
