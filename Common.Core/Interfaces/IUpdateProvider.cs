using System.Threading.Tasks;

namespace Common.Core.Interfaces
{
    /// <summary>
    ///     Установка новой версии приложения; каждая платформа регистрирует свою реализацию
    ///     в DependencyService
    /// </summary>
    public interface IUpdateProvider
    {
        Task UpdateApp(string appPath, string message);
    }
}
