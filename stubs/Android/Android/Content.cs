// Plain stand-in for Android's Android.Content and Android.Content.PM API (Mono.Android), which
// can't run here: the members that SmartTask.Droid and Common.CoreDroid call. Resources, services
// and activity starts are served by the text-screen host (AndroidHost.Host).
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidHost;

namespace Android.Content
{
    public abstract class Context
    {
        public const string ActivityService = "activity";
        public const string NotificationService = "notification";

        public virtual string PackageName => Host.PackageName;

        public PackageManager PackageManager { get; } = new PackageManager();

        /// <summary>The app's cache folder (device storage of the host, under the Personal folder).</summary>
        public Java.IO.File CacheDir => Host.StorageFolder("cache");

        /// <summary>Reads the string resource from the app's Resources/values files.</summary>
        public string GetString(int resId) => Host.GetString(resId);

        public object GetSystemService(string name)
        {
            switch (name)
            {
                case ActivityService:
                    return new ActivityManager();
                case NotificationService:
                    return new NotificationManager();
                default:
                    return null;
            }
        }

        public void StartActivity(Intent intent)
        {
            Host.StartActivity(intent);
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
        ClearTop = 0x04000000
    }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, System.Type type)
        {
            ComponentType = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; set; }

        public Bundle Extras { get; private set; }

        /// <summary>The activity class the intent names (Android keeps it as the intent's component).</summary>
        public System.Type ComponentType { get; set; }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            if (Extras == null)
                Extras = new Bundle();
            Extras.PutString(name, value);
            return this;
        }

        public override string ToString()
        {
            return $"Intent {{ act={Action} dat={Data} typ={Type} cmp={ComponentType?.Name} }}";
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum LaunchMode
    {
        SingleTop = 1
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageInfo
    {
        public string VersionName { get; set; }
    }

    public class PackageManager
    {
        /// <summary>The installed app's package: its name and the version of the app assembly.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            return new PackageInfo { VersionName = Host.VersionName };
        }
    }
}
