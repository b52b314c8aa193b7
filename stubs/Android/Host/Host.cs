// Plain stand-in for an Android device running the app (Android and Xamarin.Forms' Android platform
// can't run here). It launches the app as Android does: it creates the app assembly's [Application]
// class (ctor (IntPtr, JniHandleOwnership)) and calls OnCreate, then the MainLauncher [Activity] and
// its OnCreate(bundle), OnStart, OnResume. There is one main thread (a looper with its own
// SynchronizationContext). The screen is plain text: the page on top with its numbered labels,
// entries, buttons and list rows (then each row's text fields, tappable views and [Menu: ...] long-press
// items, and a list's [Pull to refresh]), the open dialog, and the notifications (numbered too: tap
// opens one). When the last activity finishes (back at the root), or on the Home key, the home screen
// shows the app's icon and the notifications: tap the icon to start the app again, or to bring back the
// activity left in the background (restarted and resumed, with its pages as they were); while there, the
// app's process is not in the foreground.
//
// In-process API (tests and the launcher; every call is made from a thread other than the main one):
//   Host.Launch(Assembly appAssembly)          start the app; returns when the main thread is idle
//   Host.Shutdown()                             stop the app and reset Xamarin.Forms' static state, so
//                                               Launch can start a fresh app in the same process
//   Host.IsRunning / Host.Application / Host.Activity   the running app, its [Application] object and top activity
//   Host.Run(Action) / T Host.Run<T>(Func<T>)   run on the main thread, then wait until idle
//   Task Host.RunAsync(Func<Task>) / Task<T> Host.RunAsync<T>(Func<Task<T>>)
//                                               run on the main thread, await the task, then wait until idle
//   bool Host.WaitIdle()                        wait (up to IdleTimeout) until no work is queued or running, no
//                                               async void method is awaiting (unless a dialog waits for the
//                                               user) and no timer of up to 3 s is pending; false on timeout
//   TimeSpan Host.IdleTimeout                   default 30 s
//   string Host.Screen()                        the screen text
//   Page Host.FrontPage                         the page Screen shows (the root followed through containers)
//   string Host.Execute(string command)         run one command (as typed on stdin); returns the screen after it:
//       tap N | type N text | back | home | quit   the user's commands (home: Android's Home key)
//       ok | cancel | tap N | type text         answer the open dialog (alert: ok/cancel, action sheet: tap N
//                                               or cancel, prompt: type text, then ok or cancel)
//       open URI                                the device opens a link (as Deliver)
//       push KEY=VALUE [KEY=VALUE ...]          the push service delivers a data message (values may be "quoted"),
//                                               e.g. push TASKID=1 message="Task changed" (Common.CoreDroid reads
//                                               title, message and type; all keys go into the payload)
//   Host.PendingDialog                          the open dialog or null: Title, Message, Buttons, Accept(),
//                                               Cancel(), Choose(string button), Type(string text)
//   Host.Deliver(Intent intent)                 the device opens an intent (e.g. a configuration link:
//                                               new Intent(Intent.ActionView, Android.Net.Uri.Parse("smarttask...")))
//   Host.Push(IDictionary<string, string> data) deliver a push data message (PushStandIn.PushService) and wait idle
//   Host.Notifications                          the shown notifications; Host.OpenNotification(int index) opens one
//   Host.RunningProcesses                       optional override of ActivityManager.RunningAppProcesses (may return null)
//   Host.Errors                                 exceptions thrown by work on the main thread (Android would crash)
//   Host.Out                                    where the host writes its events (default Console.Out)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using PushStandIn;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Activity = Android.App.Activity;
using Application = Android.App.Application;

namespace AndroidHost
{
    public static partial class Host
    {
        static Looper _looper;
        static Assembly _appAssembly;
        static Dictionary<string, string> _strings;
        static readonly List<Activity> _activities = new List<Activity>();
        static readonly List<Exception> _errors = new List<Exception>();
        static readonly List<(int Id, Notification Notification)> _notifications = new List<(int, Notification)>();
        static bool _topResumed;
        static bool _home;

        public static TextWriter Out { get; set; } = Console.Out;

        public static TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(30);

        public static bool IsRunning => _looper != null;

        public static bool IsMainThread => _looper != null && _looper.IsCurrent;

        /// <summary>The app's [Application] object.</summary>
        public static Application Application { get; private set; }

        /// <summary>The activity on top, or null when none runs (the home screen).</summary>
        public static Activity Activity => _activities.LastOrDefault();

        public static IReadOnlyList<Exception> Errors
        {
            get { lock (_errors) return _errors.ToList(); }
        }

        public static IReadOnlyList<Notification> Notifications => _notifications.Select(n => n.Notification).ToList();

        /// <summary>When set, ActivityManager.RunningAppProcesses returns its result (which may be null).</summary>
        public static Func<IList<ActivityManager.RunningAppProcessInfo>> RunningProcesses { get; set; }

        /// <summary>The app's package name: its assembly name in lower case.</summary>
        public static string PackageName => _appAssembly?.GetName().Name.ToLowerInvariant();

        /// <summary>The app's version: the informational version of its assembly.</summary>
        public static string VersionName
        {
            get
            {
                var version = _appAssembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                    ?? _appAssembly?.GetName().Version?.ToString();
                return version?.Split('+')[0];
            }
        }

        #region Launch and shutdown

        public static void Launch(Assembly appAssembly)
        {
            if (IsRunning)
                throw new InvalidOperationException("An app is already running; call Shutdown first.");
            _appAssembly = appAssembly ?? throw new ArgumentNullException(nameof(appAssembly));
            _strings = null;
            lock (_errors)
                _errors.Clear();
            loadReferences(appAssembly, new HashSet<string>());

            _looper = new Looper(onError, reconcilePages, () => _dialogs.Count > 0);
            _looper.Invoke(() =>
            {
                var applicationType = appAssembly.GetTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t)
                    && t.GetCustomAttribute<ApplicationAttribute>() != null) ?? typeof(Application);
                Application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                Android.App.Application.Context = Application;
                Application.OnCreate();
                return 0;
            });
            launchMainActivity();
            WaitIdle();
        }

        public static void Shutdown()
        {
            if (!IsRunning)
                return;
            try
            {
                _looper.Invoke(() =>
                {
                    while (_activities.Count > 0)
                        destroy(_activities[_activities.Count - 1]);
                    reconcilePages();
                    return 0;
                });
            }
            catch (Exception e)
            {
                onError(e);
            }
            _looper.Stop();
            _looper = null;

            Xamarin.Forms.Application.Current = null;
            Android.App.Application.Context = null;
            Application = null;
            _activities.Clear();
            _notifications.Clear();
            _dialogs.Clear();
            _appeared.Clear();
            _dialogsSubscribed = false;
            _topResumed = false;
            _home = false;
            PushService.Reset();
            Forms.Reset();
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.Static | BindingFlags.NonPublic)?.Invoke(null, null);
            resetDependencyService();
        }

        static void resetDependencyService()
        {
            var type = typeof(DependencyService);
            type.GetField("s_initialized", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, false);
            (type.GetField("DependencyTypes", BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null) as System.Collections.IList)?.Clear();
            (type.GetField("DependencyImplementations", BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null) as System.Collections.IDictionary)?.Clear();
        }

        /// <summary>Loads the assemblies the app references, as Android loads the app's assemblies at start.</summary>
        static void loadReferences(Assembly assembly, HashSet<string> seen)
        {
            foreach (var name in assembly.GetReferencedAssemblies())
            {
                if (!seen.Add(name.FullName))
                    continue;
                try
                {
                    loadReferences(Assembly.Load(name), seen);
                }
                catch (Exception)
                {
                    // a reference that is never used need not load
                }
            }
        }

        static void launchMainActivity()
        {
            var launcher = activityTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("The app has no MainLauncher activity.");
            var intent = new Intent(Intent.ActionMain) { ComponentType = launcher };
            StartActivity(intent);
        }

        static IEnumerable<Type> activityTypes() => _appAssembly.GetTypes().Where(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract);

        #endregion

        #region Main thread

        public static void Run(Action action)
        {
            requireRunning();
            _looper.Invoke(() => { action(); return 0; });
            WaitIdle();
        }

        public static T Run<T>(Func<T> func)
        {
            requireRunning();
            var result = _looper.Invoke(func);
            WaitIdle();
            return result;
        }

        public static async Task RunAsync(Func<Task> func)
        {
            await RunAsync(async () => { await func(); return 0; });
        }

        public static async Task<T> RunAsync<T>(Func<Task<T>> func)
        {
            requireRunning();
            var task = _looper.Invoke(func);
            if (await Task.WhenAny(task, Task.Delay(IdleTimeout)) != task)
                throw new TimeoutException("The main-thread task did not finish.");
            await Task.Run(() => WaitIdle());
            return await task;
        }

        public static bool WaitIdle()
        {
            var looper = _looper;
            return looper == null || looper.WaitIdle(IdleTimeout);
        }

        /// <summary>Posts work to the main thread (Device.BeginInvokeOnMainThread).</summary>
        internal static void Post(Action action)
        {
            requireRunning();
            _looper.Enqueue(action);
        }

        /// <summary>Device.StartTimer: the callback runs on the main thread after each interval while it returns true.</summary>
        internal static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            requireRunning();
            _looper.StartTimer(interval, callback);
        }

        static void requireRunning()
        {
            if (!IsRunning)
                throw new InvalidOperationException("The app is not running; call Host.Launch first.");
        }

        static void onError(Exception e)
        {
            lock (_errors)
                _errors.Add(e);
            Out.WriteLine("[crash] " + e);
        }

        #endregion

        #region Activities and intents

        public static void Deliver(Intent intent)
        {
            requireRunning();
            StartActivity(intent);
            WaitIdle();
        }

        /// <summary>Context.StartActivity: the activity named by the intent or whose intent filter takes it.</summary>
        internal static void StartActivity(Intent intent)
        {
            Post(() => startActivity(intent));
        }

        static void startActivity(Intent intent)
        {
            var type = intent.ComponentType ?? activityTypes().FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>()
                .Any(f => f.Actions.Contains(intent.Action) && (f.DataScheme == null || f.DataScheme == intent.Data?.Scheme)));
            if (type == null)
            {
                if (intent.Type == "application/vnd.android.package-archive")
                    Out.WriteLine("[package installer] installing " + intent.Data);
                else
                    Out.WriteLine("[system] no app opens " + intent);
                return;
            }

            var top = Activity;
            var fromHome = _home;
            _home = false;
            var singleTop = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTop
                || intent.Flags.HasFlag(ActivityFlags.SingleTop);
            if (top != null && top.GetType() == type && singleTop)
            {
                // From the background the activity restarts, takes the intent, then resumes.
                if (fromHome)
                    top.PerformStart();
                top.PerformNewIntent(intent);
                if (fromHome)
                {
                    top.PerformResume();
                    _topResumed = true;
                }
                return;
            }

            if (top != null && _topResumed)
                top.PerformPause();
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            _activities.Add(activity);
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
            _topResumed = true;
            if (!fromHome)
                top?.PerformStop();
        }

        /// <summary>Activity.Finish: the activity pauses, stops and is destroyed; the one below resumes.</summary>
        internal static void FinishActivity(Activity activity)
        {
            activity.IsFinishing = true;
            Post(() =>
            {
                if (_activities.Contains(activity))
                    destroy(activity);
            });
        }

        static void destroy(Activity activity)
        {
            var wasTop = activity == Activity;
            if (wasTop && _topResumed)
                activity.PerformPause();
            _activities.Remove(activity);
            if (!(wasTop && _home))
                activity.PerformStop();
            activity.PerformDestroy();
            if (wasTop && !_home)
            {
                _topResumed = false;
                var below = Activity;
                if (below != null)
                {
                    below.PerformStart();
                    below.PerformResume();
                    _topResumed = true;
                }
            }
        }

        /// <summary>Android's Home key: the activity on top pauses and stops; the home screen shows.</summary>
        static void goHome()
        {
            var top = Activity;
            if (top == null || _home)
                return;
            if (_topResumed)
                top.PerformPause();
            _topResumed = false;
            top.PerformStop();
            _home = true;
        }

        /// <summary>The app's icon tapped on the home screen: the activity left there restarts and resumes.</summary>
        static void returnFromHome()
        {
            _home = false;
            Activity.PerformStart();
            Activity.PerformResume();
            _topResumed = true;
        }

        internal static void QuitApplication()
        {
            Post(() =>
            {
                while (_activities.Count > 0)
                    destroy(_activities[_activities.Count - 1]);
            });
        }

        /// <summary>The app's one process: in the foreground while one of its activities is resumed.</summary>
        internal static IList<ActivityManager.RunningAppProcessInfo> RunningAppProcesses()
        {
            if (RunningProcesses != null)
                return RunningProcesses();
            return new List<ActivityManager.RunningAppProcessInfo>
            {
                new ActivityManager.RunningAppProcessInfo
                {
                    ProcessName = PackageName,
                    Importance = Activity != null && _topResumed ? Importance.Foreground : Importance.Cached
                }
            };
        }

        #endregion

        #region Notifications and push

        /// <summary>Delivers a push data message through the push stand-in, then waits until idle.</summary>
        public static bool Push(IDictionary<string, string> data)
        {
            var delivered = PushService.Send(data);
            WaitIdle();
            return delivered;
        }

        internal static void PostNotification(int id, Notification notification)
        {
            lock (_notifications)
            {
                _notifications.RemoveAll(n => n.Id == id);
                _notifications.Add((id, notification));
            }
            Out.WriteLine($"[notification] {notification.ContentTitle}: {notification.ContentText}");
        }

        /// <summary>The user opens the notification (index into Notifications): its intent starts.</summary>
        public static void OpenNotification(int index)
        {
            requireRunning();
            _looper.Invoke(() => { openNotification(_notifications[index].Notification); return 0; });
            WaitIdle();
        }

        static void openNotification(Notification notification)
        {
            if (notification.AutoCancel)
                _notifications.RemoveAll(n => n.Notification == notification);
            notification.ContentIntent?.Send();
        }

        #endregion

        #region Resources and storage

        /// <summary>The string resource with the id, from the app's Resources/values/*.xml.</summary>
        internal static string GetString(int resId)
        {
            var stringClass = _appAssembly.GetTypes().FirstOrDefault(t => t.Name == "String" && t.DeclaringType?.Name == "Resource");
            var field = stringClass?.GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == resId);
            if (field == null)
                throw new InvalidOperationException($"Unknown string resource 0x{resId:x}.");
            return stringByName(field.Name);
        }

        static string stringByName(string name)
        {
            if (_strings == null)
            {
                _strings = new Dictionary<string, string>();
                var folder = Path.Combine(Path.GetDirectoryName(_appAssembly.Location), "Resources", "values");
                if (Directory.Exists(folder))
                {
                    foreach (var file in Directory.GetFiles(folder, "*.xml"))
                        foreach (var element in XDocument.Load(file).Root.Elements("string"))
                            _strings[(string)element.Attribute("name")] = element.Value;
                }
            }
            return _strings.TryGetValue(name, out var value) ? value : throw new InvalidOperationException($"Unknown string resource {name}.");
        }

        /// <summary>"@string/name" as the label of an activity shows it.</summary>
        static string resolveLabel(string label)
        {
            return label != null && label.StartsWith("@string/") ? stringByName(label.Substring("@string/".Length)) : label;
        }

        /// <summary>A folder of the stand-in device's storage (under the Personal folder).</summary>
        internal static Java.IO.File StorageFolder(string name)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".android-device", name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        #endregion
    }
}
