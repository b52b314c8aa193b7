// Stand-in for the PCLStorage package (not served by NuGet here): only the members the project
// calls, on System.IO. LocalStorage is the personal folder.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PCLStorage
{
    /// <summary>
    /// Current is one DiskFileSystem whose folders and files only hold paths; every call works
    /// straight on System.IO and returns a completed task. Each read of LocalStorage builds a new
    /// DiskFolder and creates the personal folder if it is missing. WriteAllTextAsync truncates the
    /// opened stream before writing, so shorter text leaves no old tail behind.
    /// </summary>
    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new DiskFileSystem();
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }

        /// <summary>
        /// Null when no file has this path.
        /// </summary>
        Task<IFile> GetFileFromPathAsync(string path, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Null when no folder has this path.
        /// </summary>
        Task<IFolder> GetFolderFromPathAsync(string path, CancellationToken cancellationToken = default(CancellationToken));
    }

    public interface IFolder
    {
        string Path { get; }

        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default(CancellationToken));

        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default(CancellationToken));
    }

    public interface IFile
    {
        string Path { get; }

        Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default(CancellationToken));
    }

    public enum CreationCollisionOption
    {
        ReplaceExisting = 1,
        OpenIfExists = 3
    }

    public enum FileAccess
    {
        ReadAndWrite = 1
    }

    public static class FileExtensions
    {
        public static async Task WriteAllTextAsync(this IFile file, string contents)
        {
            using (var stream = await file.OpenAsync(FileAccess.ReadAndWrite))
            {
                stream.SetLength(0);
                using (var writer = new StreamWriter(stream))
                    await writer.WriteAsync(contents);
            }
        }
    }

    internal class DiskFileSystem : IFileSystem
    {
        public IFolder LocalStorage => new DiskFolder(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create));

        public Task<IFile> GetFileFromPathAsync(string path, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.FromResult<IFile>(File.Exists(path) ? new DiskFile(path) : null);
        }

        public Task<IFolder> GetFolderFromPathAsync(string path, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.FromResult<IFolder>(Directory.Exists(path) ? new DiskFolder(path) : null);
        }
    }

    internal class DiskFolder : IFolder
    {
        public DiskFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default(CancellationToken))
        {
            var path = System.IO.Path.Combine(Path, desiredName);
            Directory.CreateDirectory(Path);
            if (option == CreationCollisionOption.ReplaceExisting || !File.Exists(path))
                File.WriteAllBytes(path, new byte[0]);
            return Task.FromResult<IFile>(new DiskFile(path));
        }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default(CancellationToken))
        {
            var path = System.IO.Path.Combine(Path, desiredName);
            if (option == CreationCollisionOption.ReplaceExisting && Directory.Exists(path))
                Directory.Delete(path, true);
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new DiskFolder(path));
        }
    }

    internal class DiskFile : IFile
    {
        public DiskFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.FromResult<Stream>(new FileStream(Path, FileMode.Open, System.IO.FileAccess.ReadWrite));
        }
    }
}
