using System.Threading.Tasks;

namespace Common.Core.Interfaces
{
    /// <summary>
    /// Installs a new version of the application; each platform registers its implementation
    /// with DependencyService.
    /// </summary>
    public interface IUpdateProvider
    {
        Task UpdateApp(string appPath, string message);
    }
}
