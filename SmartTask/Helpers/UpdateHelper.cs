/*
 * Handles in-app updates for builds that may update themselves. CanUpdate decides eligibility from
 * the app name on Android and the package id on iOS. CheckUpdate reads a version from an info file
 * on the update server and compares it with the installed version. It returns an empty string when
 * the server is unreachable, null when there is no newer version or anything fails, and otherwise
 * the server's version string. Update then passes a platform-specific download link to the
 * platform's IUpdateProvider.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.Core.Converters;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.Tools;
using Newtonsoft.Json;
using Plugin.Connectivity;
using SmartTask.Interfaces;
using SmartTask.Properties;
using Xamarin.Forms;

namespace SmartTask.Helpers
{
    public class UpdateHelper
    {
		private static readonly string _appVersionKey = "APPVERSION";

        public static bool CanUpdate()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    var appName = DependencyService.Get<IAppInfoProvider>().GetAppName();
                    // On Android a null app name means the build cannot update, rather than
                    // causing an exception.
                    return appName != null && appName.StartsWith("(b)", StringComparison.OrdinalIgnoreCase);
                case Device.iOS:
					return DependencyService.Get<IAppInfoProvider>().GetPackageId().EndsWith("-enterprise", StringComparison.OrdinalIgnoreCase);
                default:
                    return false;
            }
        }

        public static async Task<string> CheckUpdate() {
            try {
                // Reachability probe on port 80 with a 5000 ms timeout; on failure it shows a
                // toast and returns an empty string, which callers can tell apart from the null
                // results below.
                if (!(await CrossConnectivity.Current.IsRemoteReachable("https://updates.example", 80, 5000)))  {
                    UserDialogs.Instance.Toast(Resources.UnableConnectToUpdateServer);
                    return string.Empty;
                }
                
                string fileContent;
                // A failed download is treated like an empty file, so it ends in a null result
                // instead of throwing.
                try {
                    fileContent = await FileDownloader.DownloadString("https://updates.example/apps/SmartTask.info");
                }
                catch (Exception) {
                    fileContent = null;
                }                
                
                // The info file must be a flat JSON object of string values that contains the
                // APPVERSION key.
                var json = string.IsNullOrEmpty(fileContent) ? null : 
							JsonConvert.DeserializeObject<Dictionary<string, string>>(fileContent, new JsonDateTimeConverter());

                if (json == null || !json.ContainsKey(_appVersionKey)) {
                    return null;
                }

                var appServerVersion = json[_appVersionKey];
                var appCurrVersion = DependencyService.Get<IAppInfoProvider>().GetAppVersion();
                
                if (string.IsNullOrEmpty(appServerVersion) || string.IsNullOrEmpty(appCurrVersion)) {
                    return null;
                }

                // Both versions are normalized first because System.Version rejects a single
                // component; for example "3" becomes "3.00", which parses as 3.0.
                var serverVersion = new Version(convertToCorrectVersion(appServerVersion));
                var currVersion = new Version(convertToCorrectVersion(appCurrVersion));
                // Returns the raw server string, not the normalized one, and only when that
                // version is strictly newer; an equal or older version gives null.
                return serverVersion.CompareTo(currVersion) > 0 ? appServerVersion : null;
            }
            catch (Exception) {
				return null;
            }
		}

        private static string convertToCorrectVersion(string version) {
            // Appends ".00" only when splitting on '.' yields a single part: "5" becomes "5.00",
            // while "5.1" is left unchanged.
            if (Common.Core.Tools.Text.Split(version, '.', false).Length == 1) {
                version += ".00";
            }
            return version;
        }
        
        public static async Task Update()
        {
            // Other platforms have no update path, so the method returns without doing anything.
            if (Device.RuntimePlatform != Device.Android && Device.RuntimePlatform != Device.iOS) {
                return;
            }
            // Android gets the APK URL directly; iOS gets an itms-services link that points at a
            // plist manifest.
            var appPath = Device.RuntimePlatform == Device.Android ? "https://updates.example/apps/SmartTask.apk" :
											"itms-services://?action=download-manifest&url=https://updates.example/apps/SmartTask.plist";

            // The platform's IUpdateProvider performs the download and receives the localized
            // downloading text.
            await DependencyService.Get<IUpdateProvider>().UpdateApp(appPath, Resources.UpdateDownloading);
        }
    }
}
