using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Common.Core.Helpers
{
    public static class FileDownloader
    {
        /// <summary>
        /// The text at the URL; throws when it cannot be fetched.
        /// </summary>
        public static Task<string> DownloadString(string url)
        {
            return WebServiceHelper.Client.GetStringAsync(url);
        }

        /// <summary>
        /// Downloads the file at the URL (in the current session) into the folder under the
        /// given name and returns its local path, or null when the download fails. With useCache,
        /// a file already in the folder is taken as it is.
        /// </summary>
        public static async Task<string> DownloadFile(string folderPath, string fileName, string url, bool useCache = true)
        {
            var path = Path.Combine(folderPath, fileName);
            if (useCache && File.Exists(path))
                return path;

            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    if (!string.IsNullOrEmpty(Settings.Session))
                        request.Headers.Add(WebServiceHelper.SessionHeader, Settings.Session);

                    using (var response = await WebServiceHelper.Client.SendAsync(request))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            LogHelper.WriteToLog("DownloadFile", "Error " + (int)response.StatusCode, url);
                            return null;
                        }

                        var data = await response.Content.ReadAsByteArrayAsync();
                        Directory.CreateDirectory(folderPath);
                        File.WriteAllBytes(path, data);
                        return path;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteToLog("DownloadFile", "Error", e.Message);
                return null;
            }
        }
    }
}
