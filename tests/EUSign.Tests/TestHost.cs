/*
 * Builds a minimal Xamarin.Forms environment once per test process and lets tests wait for a modal
 * page. Start triggers a one-time setup that points HOME at a new temp folder, installs platform
 * services that run main-thread work inline, registers dependencies and creates an Application
 * with an empty page. WaitForPopup polls that application's modal stack, so Start must run first
 * because it reads Application.Current.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Common.EUSign;
using EUSignStandIn;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace EUSign.Tests
{
    /// <summary>
    /// The least of a Xamarin.Forms platform these tests need: DependencyService and the main
    /// thread (run in place), an application whose modal stack shows the popups, a fresh personal
    /// folder for the settings and the key store, and the signing library's stand-in registered
    /// as a platform registers its native library.
    /// </summary>
    internal static class TestHost
    {
        /// <summary>
        /// Lazy runs the setup at most once, even when tests call Start from several threads, and
        /// its value exists only to mark that setup happened.
        /// </summary>
        private static readonly Lazy<bool> _started = new Lazy<bool>(() =>
        {
            var home = Path.Combine(Path.GetTempPath(), "eusign-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            // Each run gets its own empty folder, so code that resolves the home directory from
            // HOME never reads state left by an earlier run.
            Environment.SetEnvironmentVariable("HOME", home);
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<ISignatureRepository, SignatureRepository>();
            // Loads Common.CoreDroid, whose [assembly: Dependency] registers the Android key store.
            GC.KeepAlive(typeof(Common.CoreDroid.Helpers.EUStorage).Assembly);
            // The constructor sets Application.Current, which keeps the instance alive without
            // storing it here.
            new Application { MainPage = new ContentPage() };
            return true;
        });

        public static void Start() => _ = _started.Value;

        public static async Task<T> WaitForPopup<T>() where T : Page
        {
            // Polls for about five seconds (100 tries × 50 ms), and only the topmost modal page is
            // checked, so a page covered by another is not found.
            for (var i = 0; i < 100; i++)
            {
                if (Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() is T page)
                    return page;
                await Task.Delay(50);
            }
            throw new TimeoutException(typeof(T).Name + " was not shown");
        }

        private class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        private class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => false;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// Runs the action synchronously on the calling thread, so queued main-thread work
            /// finishes before the call returns.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();
            /// <summary>
            /// Tickers, timers, streams and isolated storage throw, so any test path that needs
            /// them fails instead of hanging.
            /// </summary>
            public Ticker CreateTicker() => throw new NotSupportedException();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            /// <summary>
            /// Hashes return the input unchanged.
            /// </summary>
            public string GetHash(string input) => input;
            public string GetMD5Hash(string input) => input;
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) { }
            public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
            public void QuitApplication() { }
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        }
    }
}
