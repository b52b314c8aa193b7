// Stand-in for the Xam.Plugin.FilePicker package (Plugin.FilePicker, not served by NuGet here):
// only the members the project calls. There is no file browser: PickFile asks the user for the
// path of a file through DisplayPromptAsync on the page on top and reads that file.
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;
using PluginStandIns;
using Xamarin.Forms;

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new PromptFilePicker();
    }

    internal class PromptFilePicker : IFilePicker
    {
        /// <summary>
        /// A path that names no file is asked again, since a picker offers only existing files;
        /// a cancel or an empty answer gives null.
        /// </summary>
        public async Task<FileData> PickFile(string[] allowedTypes = null)
        {
            var message = "Path of the file:";
            while (true)
            {
                string path = null;
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    var page = PageOnTop.Get();
                    if (page != null)
                        path = await page.DisplayPromptAsync("Choose a file", message);
                });

                if (string.IsNullOrWhiteSpace(path))
                    return null;

                path = path.Trim();
                if (File.Exists(path))
                    return new FileData(Path.GetFileName(path), File.ReadAllBytes(path));

                message = "No such file: " + path + ". Path of the file:";
            }
        }
    }
}

namespace Plugin.FilePicker.Abstractions
{
    public interface IFilePicker
    {
        Task<FileData> PickFile(string[] allowedTypes = null);
    }

    public class FileData
    {
        public FileData(string fileName, byte[] dataArray)
        {
            FileName = fileName;
            DataArray = dataArray;
        }

        public string FileName { get; set; }

        public byte[] DataArray { get; }
    }
}
