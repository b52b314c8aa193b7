using System.Threading.Tasks;

namespace Common.Core.Helpers
{
    /// <summary>
    /// Device folders; each platform registers its implementation with DependencyService.
    /// </summary>
    public interface IFileSystemHelper
    {
        Task<string> GetTempFolderPath();

        string GetDocumentsFolderPath();
    }
}
