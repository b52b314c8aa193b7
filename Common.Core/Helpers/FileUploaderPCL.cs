using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Core.Helpers
{
    public static class FileUploaderPCL
    {
        /// <summary>
        /// Uploads the file to the service and returns the temporary name the server keeps it
        /// under, or null when the upload fails.
        /// </summary>
        public static async Task<string> UploadFile(string fileName, byte[] data)
        {
            var content = new ByteArrayContent(data);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            var reply = await WebServiceHelper.Post(Settings.Url, Settings.Session, "UPLOAD?fileName=" + Uri.EscapeDataString(fileName), content, CancellationToken.None);
            return WebServiceHelper.Unquote(reply);
        }
    }
}
