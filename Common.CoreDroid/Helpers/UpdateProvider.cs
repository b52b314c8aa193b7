using System;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.Content;
using Common.Core.Helpers;
using Common.Core.Interfaces;

namespace Common.CoreDroid.Helpers
{
    /// <summary>
    /// Downloads the new package into the Downloads folder, showing the message meanwhile, and
    /// hands it to the package installer. A failed download is logged by FileDownloader and
    /// installs nothing.
    /// </summary>
    public class UpdateProvider : IUpdateProvider
    {
        public async Task UpdateApp(string appPath, string message)
        {
            var downloads = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);
            var fileName = Path.GetFileName(new Uri(appPath).AbsolutePath);

            string packagePath;
            UserDialogs.Instance.ShowLoading(message);
            try
            {
                packagePath = await FileDownloader.DownloadFile(downloads.AbsolutePath, fileName, appPath, false);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }

            if (packagePath == null)
                return;

            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(Android.Net.Uri.FromFile(new Java.IO.File(packagePath)), "application/vnd.android.package-archive");
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }
    }
}
