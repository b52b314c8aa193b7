using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Common.Core;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.ViewModel;
using Common.Core.ViewModel.UrlSettingsViewModel;
using Xunit;

namespace CommonCore.Tests
{
    /// <summary>
    /// DisableParallelization keeps this collection from running at the same time as other tests
    /// that also write Settings.
    /// </summary>
    [CollectionDefinition("SignInAndAddresses", DisableParallelization = true)]
    public class SignInAndAddressesCollection
    {
    }

    /// <summary>
    /// The sign-in form, the address list and the page base. The settings live in a fresh
    /// personal folder (HOME) when these tests are the first to touch them.
    /// </summary>
    [Collection("SignInAndAddresses")]
    public class SignInAndAddressTests
    {
        static SignInAndAddressTests()
        {
            var home = Path.Combine(Path.GetTempPath(), "commoncore-signin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            // Setting HOME only has an effect if it happens before the settings store first
            // resolves its folder.
            Environment.SetEnvironmentVariable("HOME", home);
        }

        [Fact]
        public async Task EmptyPasswordIsRefusedWithReasonAndNoServerCall()
        {
            // Port 0 lets the OS choose a free port. The listener only exists to show whether any
            // connection was tried.
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            try
            {
                var viewModel = new AuthenticationViewModel
                {
                    UserLogin = "ivanov",
                    Password = "",
                    Url = "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/ws/webservice.asmx"
                };

                Assert.False(await viewModel.AttemptToAuthenticate());
                Assert.False(string.IsNullOrEmpty(viewModel.AuthenticationStatus));
                // Pending stays false when no client connected, which shows the empty password was
                // rejected before any request went out.
                Assert.False(server.Pending());
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public async Task RefusedSignInLeavesUserSignedOutAndSaysWhy()
        {
            // Starts signed out so the later check shows a refused login does not switch the flag
            // on.
            Settings.IsAutenticated = false;
            var port = freePort();
            var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            var answered = Task.Run(async () =>
            {
                var context = await server.GetContextAsync();
                context.Response.StatusCode = 401;
                context.Response.Close();
                return context.Request.Url.AbsolutePath;
            });
            try
            {
                var viewModel = new AuthenticationViewModel
                {
                    UserLogin = "ivanov",
                    Password = "wrong",
                    Url = "http://127.0.0.1:" + port + "/ws/webservice.asmx"
                };

                Assert.False(await viewModel.AttemptToAuthenticate());
                Assert.Equal("/ws/webservice.asmx/LOGIN", await answered);
                Assert.False(Settings.IsAutenticated);
                Assert.False(string.IsNullOrEmpty(viewModel.AuthenticationStatus));
                // IsNotBusy must be true again once the refused attempt has finished.
                Assert.True(viewModel.IsNotBusy);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void AdjustColoringMarksOnlyTheCurrentAddress()
        {
            // The first entry carries IsCurrent, while Settings.Url names the second, so the view
            // model must recompute both flags from Settings.Url.
            var first = new WebServiceURLViewModel { Title = "A", FullWebServiceUrl = "http://a/ws/webservice.asmx", IsCurrent = true };
            var second = new WebServiceURLViewModel { Title = "B", FullWebServiceUrl = "http://b/ws/webservice.asmx" };
            Settings.Urls = new[] { first, second };
            Settings.Url = second.FullWebServiceUrl;

            var viewModel = new UrlSettingsViewModel();

            // Assert.Same shows the list holds the very objects stored in Settings, so the flags
            // checked next are set on those objects.
            Assert.Same(first, viewModel.WebServiceURLs[0]);
            Assert.False(first.IsCurrent);
            Assert.True(second.IsCurrent);
        }

        [Fact]
        public void AddressAddedToListIsSaved()
        {
            Settings.Urls = new WebServiceURLViewModel[0];
            var added = new WebServiceURLViewModel { Title = "C", FullWebServiceUrl = "http://c/ws/webservice.asmx" };

            // Only adding to the view model's collection is needed: Settings.Urls must contain the
            // new entry with no further call.
            new UrlSettingsViewModel().WebServiceURLs.Add(added);

            Assert.Contains(added, Settings.Urls);
        }

        [Fact]
        public void OnLoadedRunsOnceOnFirstAppearanceAfterConstruction()
        {
            var page = new CountingPage();
            Assert.Equal(0, page.Loaded);

            // Appearing twice with a disappearing in between must fire OnLoaded only on the first
            // appearance.
            page.SendAppearing();
            page.SendDisappearing();
            page.SendAppearing();

            Assert.Equal(1, page.Loaded);
            // True only if OnLoaded ran after the constructor body had set _constructed.
            Assert.True(page.ConstructedBeforeLoad);
        }

        [Fact]
        public void OrientationIsReportedOnlyWhenItChanges()
        {
            var page = new CountingPage();

            // 400x800 is portrait and 410x800 stays portrait, so it must not be reported again.
            // 800x400 is landscape, which gives exactly two reports.
            page.Layout(new Xamarin.Forms.Rectangle(0, 0, 400, 800));
            page.Layout(new Xamarin.Forms.Rectangle(0, 0, 410, 800));
            page.Layout(new Xamarin.Forms.Rectangle(0, 0, 800, 400));

            Assert.Equal("Portrait,Landscape", string.Join(",", page.Orientations));
        }

        /// <summary>
        /// Binds port 0 to learn a free port, then releases it for the HttpListener to use.
        /// </summary>
        private static int freePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private class CountingPage : BaseContentPage<BaseViewModel>
        {
            private readonly bool _constructed;

            public CountingPage()
            {
                _constructed = true;
            }

            public int Loaded { get; private set; }

            public bool ConstructedBeforeLoad { get; private set; }

            public System.Collections.Generic.List<DeviceOrientation> Orientations { get; } = new System.Collections.Generic.List<DeviceOrientation>();

            /// <summary>
            /// The base is called first so the base class's own load work still runs.
            /// </summary>
            protected override void OnLoaded()
            {
                base.OnLoaded();
                Loaded++;
                ConstructedBeforeLoad = _constructed;
            }

            protected override void OnOrientationChanged(DeviceOrientation orientation)
            {
                Orientations.Add(orientation);
            }
        }
    }
}
