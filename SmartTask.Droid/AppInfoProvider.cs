using SmartTask.Droid;
using SmartTask.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(AppInfoProvider))]

namespace SmartTask.Droid
{
    /// <summary>
    /// The installed package's identity: its package name, its label (the app_name resource) and
    /// its version name.
    /// </summary>
    public class AppInfoProvider : IAppInfoProvider
    {
        public string GetPackageId()
        {
            return Android.App.Application.Context.PackageName;
        }

        public string GetAppName()
        {
            return Android.App.Application.Context.GetString(Resource.String.app_name);
        }

        public string GetAppVersion()
        {
            var context = Android.App.Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }
    }
}
