using System.Threading.Tasks;
using Common.Core.Helpers;

namespace Common.CoreDroid.Helpers
{
    /// <summary>
    /// Device folders: the app's cache for temporary files, the shared storage for documents the
    /// user keeps.
    /// </summary>
    public class FileSystemHelper : IFileSystemHelper
    {
        public Task<string> GetTempFolderPath()
        {
            return Task.FromResult(Android.App.Application.Context.CacheDir.AbsolutePath);
        }

        public string GetDocumentsFolderPath()
        {
            return Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
        }
    }
}
