using System;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace Common.Core.Helpers
{
    public static class ConnectionHelper
    {
        private const string _servicePath = "/ws/webservice.asmx";
        private static readonly TimeSpan _timeout = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Checks the address a user typed and returns the full web-service URL it leads to. An
        /// address without a scheme is tried over http, one that does not name the .asmx gets
        /// the service path. When the service does not answer PING, the user is told and the
        /// result is an empty string. With showLoading, a loading indicator is shown meanwhile.
        /// </summary>
        public static async Task<string> CheckConnection(string url, bool showLoading = false)
        {
            var fullUrl = (url ?? string.Empty).Trim();
            if (fullUrl.Length > 0 && !fullUrl.Contains("://"))
                fullUrl = "http://" + fullUrl;
            if (fullUrl.Length > 0 && !fullUrl.EndsWith(".asmx", StringComparison.OrdinalIgnoreCase))
                fullUrl = fullUrl.TrimEnd('/') + _servicePath;

            var loading = showLoading ? UserDialogs.Instance.Loading(fullUrl) : null;
            string reply;
            using (var cancellation = new CancellationTokenSource(_timeout))
            {
                reply = await WebServiceHelper.Execute(fullUrl, null, "PING", new { }, cancellation.Token);
            }
            loading?.Hide();

            if (reply == "true")
                return fullUrl;

            UserDialogs.Instance.Alert("Unable to connect to " + (string.IsNullOrEmpty(fullUrl) ? "an empty address" : fullUrl));
            return string.Empty;
        }
    }
}
