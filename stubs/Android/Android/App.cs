// Plain stand-in for Android's Android.App API (Mono.Android), which can't run here: the members
// that SmartTask.Droid and Common.CoreDroid call. Activities, the application object, the activity
// manager and notifications are served by the text-screen host (AndroidHost.Host).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidHost;

namespace Android.App
{
    /// <summary>The process-wide application object; the host creates the [Application] subclass first.</summary>
    public class Application : Context
    {
        public Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        /// <summary>The application's context (the [Application] object once the host created it).</summary>
        public static Context Context { get; internal set; }

        public virtual void OnCreate()
        {
        }
    }

    /// <summary>A screen of the app; the host calls its life-cycle methods as Android does.</summary>
    public class Activity : Context
    {
        public Intent Intent { get; set; }

        public Window Window { get; } = new Window();

        public bool IsFinishing { get; internal set; }

        internal int ThemeResId { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>Android's default: the activity finishes.</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void Finish()
        {
            Host.FinishActivity(this);
        }

        public virtual void SetTheme(int resid)
        {
            ThemeResId = resid;
        }

        internal void PerformCreate(Bundle bundle) => OnCreate(bundle);
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public string Theme { get; set; }
        public bool AlwaysRetainTaskState { get; set; }
        public bool StateNotNeeded { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }

    public enum Importance
    {
        Foreground = 100,
        Cached = 400
    }

    /// <summary>Reports the processes the host runs: the app's one process.</summary>
    public class ActivityManager
    {
        public IList<RunningAppProcessInfo> RunningAppProcesses => Host.RunningAppProcesses();

        public class RunningAppProcessInfo
        {
            public Importance Importance { get; set; }
            public string ProcessName { get; set; }
        }
    }

    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x08000000
    }

    /// <summary>An intent that the host starts when the user opens the notification holding it.</summary>
    public sealed class PendingIntent
    {
        PendingIntent(Context context, Intent intent)
        {
            Context = context;
            Intent = intent;
        }

        internal Context Context { get; }
        internal Intent Intent { get; }

        /// <summary>
        /// This stub ignores requestCode and flags and returns a new PendingIntent on every call;
        /// Android uses the request code to tell pending intents apart and, with UpdateCurrent,
        /// updates the extras of the matching one already there.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(context, intent);
        }

        public void Send()
        {
            Context.StartActivity(Intent);
        }
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public sealed class NotificationChannel
    {
        /// <summary>
        /// The id, name and importance are dropped in this stub, while Android's
        /// NotificationChannel keeps them.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
        }
    }

    /// <summary>A notification; the host lists it on its screen, where the user opens it.</summary>
    public sealed class Notification
    {
        public string ContentTitle { get; private set; }
        public string ContentText { get; private set; }
        public int SmallIcon { get; private set; }
        public bool AutoCancel { get; private set; }
        public PendingIntent ContentIntent { get; private set; }

        public class Builder
        {
            readonly Notification _notification = new Notification();

            /// <summary>
            /// The context and channel id are ignored in this stub; on Android 8 and later the
            /// channel id chooses the channel the notification is posted to.
            /// </summary>
            public Builder(Context context, string channelId)
            {
            }

            public Builder SetContentTitle(string title) { _notification.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { _notification.ContentText = text; return this; }
            public Builder SetSmallIcon(int icon) { _notification.SmallIcon = icon; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }
            public Notification Build() => _notification;
        }
    }

    public class NotificationManager
    {
        /// <summary>
        /// Empty in this stub; Android registers the channel with the system.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        public void Notify(int id, Notification notification)
        {
            Host.PostNotification(id, notification);
        }
    }
}
