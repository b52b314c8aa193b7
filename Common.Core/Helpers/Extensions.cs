using System;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace Common.Core.Helpers
{
    public static class Extensions
    {
        /// <summary>
        /// Shows a loading indicator with the message until the task ends.
        /// </summary>
        public static async Task ExecuteWithLoading(this Task task, string message)
        {
            var loading = UserDialogs.Instance.Loading(message);
            try
            {
                await task;
            }
            finally
            {
                loading.Hide();
            }
        }

        /// <summary>
        /// Shows a loading indicator with the message until the task ends, and returns its result.
        /// </summary>
        public static async Task<T> ExecuteWithLoading<T>(this Task<T> task, string message)
        {
            var loading = UserDialogs.Instance.Loading(message);
            try
            {
                return await task;
            }
            finally
            {
                loading.Hide();
            }
        }

        /// <summary>
        /// The download URL of a file the server keeps (an attachment or a temporary file).
        /// </summary>
        public static string GetFileUrl(this string fileName)
        {
            return Settings.Url + "/FILE?name=" + Uri.EscapeDataString(fileName);
        }

        /// <summary>
        /// The download URL of a content file of the server (e.g. a contact photo).
        /// </summary>
        public static string GetContentFileUrl(this string fileName)
        {
            return Settings.Url + "/CONTENT?name=" + Uri.EscapeDataString(fileName);
        }
    }
}
