// Plain stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android, the
// MonoAndroid part of the Xamarin.Forms package), which can't run here. Forms.Init gives
// Xamarin.Forms its platform services (RuntimePlatform "Android", the host's one main thread and
// its timers, device info, system resources); FormsAppCompatActivity loads the application and
// passes start, sleep, resume and the back button on to it. Nothing is drawn: the text-screen host
// (AndroidHost.Host) shows the pages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidHost;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;

            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            Device.Info = new Platform.Android.AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.ResourcesProvider>();
            IsInitialized = true;
        }

        /// <summary>Lets the host initialise again after it shut an app down.</summary>
        internal static void Reset()
        {
            IsInitialized = false;
            Context = null;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Application _application;
        bool _paused;

        /// <summary>The toolbar layout resource (kept; nothing is drawn).</summary>
        public static int ToolbarResource { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Host.SubscribeDialogs();
        }

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!_paused)
                _application?.SendStart();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_paused)
                _application?.SendResume();
            _paused = false;
        }

        protected override void OnPause()
        {
            base.OnPause();
            _paused = true;
            _application?.SendSleep();
        }

        /// <summary>
        /// The top modal page, or the main page, handles the back button first (a navigation page
        /// pops, a modal page closes); only when none does, the activity finishes.
        /// </summary>
        public override void OnBackPressed()
        {
            var mainPage = _application?.MainPage;
            if (mainPage != null)
            {
                var modalStack = mainPage.Navigation.ModalStack;
                var root = modalStack.Count > 0 ? modalStack[modalStack.Count - 1] : mainPage;
                if (root.SendBackButtonPressed())
                    return;
            }
            base.OnBackPressed();
        }
    }

    internal class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();

        public bool IsInvokeRequired => !Host.IsMainThread;

        /// <summary>
        /// The theme is always Light in this stub, unlike Xamarin.Forms on Android, which follows
        /// the device's night mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Host.Post(action);

        public Ticker CreateTicker() => new AndroidTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                var text = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    text.Append(b.ToString("x2"));
                return text.ToString();
            }
        }

        /// <summary>Android's sizes in scaled pixels.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                return null;
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage(Host.StorageFolder("isolated").AbsolutePath);

        /// <summary>Opens the address as Android does: with the activity that handles it.</summary>
        public void OpenUriAction(Uri uri)
        {
            Host.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())));
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback) => Host.StartTimer(interval, callback);

        public void QuitApplication() => Host.QuitApplication();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Every view measures as zero by zero here, while the real platform services measure
            // the view through its native renderer.
            return new SizeRequest(new Size(0, 0));
        }
    }

    /// <summary>Animations finish at once, as on a device with animations turned off.</summary>
    internal class AndroidTicker : Ticker
    {
        protected override void EnableTimer() => Host.Post(SendFinish);

        protected override void DisableTimer()
        {
        }
    }

    /// <summary>
    /// Screen size, scaling factor and portrait orientation are fixed values in this stub, whereas
    /// the real device info reads them from the device's display and follows rotation.
    /// </summary>
    internal class AndroidDeviceInfo : DeviceInfo
    {
        public AndroidDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    internal class ResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// Returns an empty dictionary, unlike the real provider, which fills it with the system
        /// text styles behind Device.Styles such as the body and title styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>The app's own file store (image cache), a folder of the stand-in device.</summary>
    internal class IsolatedStorage : IIsolatedStorageFile
    {
        readonly string _root;

        public IsolatedStorage(string root)
        {
            _root = root;
        }

        string full(string path) => Path.Combine(_root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(new FileStream(full(path), mode, access, share));
        }
    }
}
