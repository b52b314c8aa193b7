/*
 * Sets up the Android side of the app. MainActivity starts from the launcher or from view intents
 * for two custom URI schemes and builds the shared App. It opens under a splash theme, then
 * switches to the main theme once the base setup has run. MainApplication fills in notification
 * parameters and uses a foreground check on its own process to set their visibility.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Graphics;
using Android.Runtime;
using ImageCircle.Forms.Plugin.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Common.Core;
using Android.Content;
using System;
using Common.CoreDroid;
using System.Collections.Generic;
using Xamarin.Forms.Internals;



namespace SmartTask.Droid
{
    /// <summary>
    /// SingleTop plus handling ScreenSize and Orientation changes here keeps rotation from
    /// recreating the activity; the splash theme is the initial one.
    /// </summary>
    [Activity(Label = "@string/app_name", Icon = "@drawable/icon", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, LaunchMode = LaunchMode.SingleTop, Theme = "@style/ST_Theme.Splash", AlwaysRetainTaskState = true, StateNotNeeded = false)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault }, DataScheme = "smarttask.2018.syritos")]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault }, DataScheme = "smarttask.2018.syrito")]

    public class MainActivity : MainActivityBase
    {
        public override ApplicationBase CreateApplication()
        {
            return new App();
        }

        protected override void OnCreate(Bundle bundle)
        {
            // Assigned before base.OnCreate so the toolbar layout is already set when the base
            // class builds its view.
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(bundle);

            ImageCircleRenderer.Init();

            // SetStatusBarColor exists only from API 21 (Lollipop), so older devices skip it.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                Window.SetStatusBarColor(Android.Graphics.Color.ParseColor("#848484"));
            }

            // The splash drawable stays as the window background while SetTheme replaces the
            // splash theme for the rest of the activity.
            Window.SetBackgroundDrawableResource(Resource.Drawable.smartTask_splash);
            SetTheme(Resource.Style.ST_Theme);
        }
    }


    [Application]
    public class MainApplication : MainApplicationBase
    {
        public MainApplication(IntPtr handle, JniHandleOwnership transfer)
          : base(handle, transfer)
        {
            NotificationSenderId = "YOUR_NOTIFICATION_SENDER_ID";
        }

        public override NotificationParameters GetNotificationParameters(Common.Core.Interfaces.NotificationPayload notificationPayload)
        {
            var notifications = base.GetNotificationParameters(notificationPayload);

            // Falls back to the app name only when the base returns a null or empty title.
            if (string.IsNullOrEmpty(notifications.Title))
                notifications.Title = GetString(Resource.String.app_name);
         
            notifications.Icon = Resource.Drawable.smartTask_small;
            notifications.ActivityType = typeof(MainActivity);
            // A notification is marked visible only when IsAppInForeground returns false.
            notifications.Visible = !IsAppInForeground();
            return notifications;
        }

       

        /// <summary>
        /// Returns true only if some running process has Foreground importance and a name equal to
        /// this package name; a null process list counts as not foreground.
        /// </summary>
        public bool IsAppInForeground()
        {
            var context = global::Android.App.Application.Context;
            var activityManager = (ActivityManager)context.GetSystemService(Context.ActivityService);
            IList<ActivityManager.RunningAppProcessInfo> runningProcesses = activityManager.RunningAppProcesses;

            if (runningProcesses == null)
                return false;

            var packageName = context.PackageName;

            foreach (var process in runningProcesses)
            {
                if (process.Importance == Android.App.Importance.Foreground && process.ProcessName == packageName)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
