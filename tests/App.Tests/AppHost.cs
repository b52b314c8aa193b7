// Test fixture for the app tests: the local server (stubs/SmartTaskServer) started in-process on a
// free loopback port, and the app launched through the Android stand-in host (AndroidHost.Host,
// whose top comment lists its API) as the start does: MainApplication, then MainActivity.
// Each test process gets a fresh HOME (the Personal folder: settings, local database, device
// storage); the tests of a process share it, so a test sets the settings it relies on.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using AndroidHost;
using Common.Core.Helpers;
using Microsoft.AspNetCore.Builder;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
    public sealed class AppHost : IDisposable
    {
        [ModuleInitializer]
        internal static void UseFreshHome()
        {
            var home = Path.Combine(Path.GetTempPath(), "smarttask-app-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
            {
                try
                {
                    Directory.Delete(home, true);
                }
                catch (IOException)
                {
                }
            };
        }

        public AppHost()
        {
            Server = SmartTaskServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
            Server.StartAsync().GetAwaiter().GetResult();
            ServiceUrl = SmartTaskServer.Program.ServiceUrl(Server);
        }

        public WebApplication Server { get; }

        /// <summary>The local server's service address, e.g. http://127.0.0.1:41234/ws/webservice.asmx.</summary>
        public string ServiceUrl { get; }

        /// <summary>Starts the app as a device does (a running one is shut down first).</summary>
        public void Launch()
        {
            Host.Shutdown();
            Host.Launch(typeof(SmartTask.Droid.MainActivity).Assembly);
        }

        /// <summary>Starts the app with no session kept from an earlier test, so it opens on the login page.</summary>
        public void LaunchSignedOut()
        {
            Settings.IsAutenticated = false;
            Settings.RememberMe = false;
            Settings.Session = null;
            Launch();
        }

        public Page FrontPage => Host.FrontPage;

        public string Screen() => Host.Screen();

        public string Execute(string command) => Host.Execute(command);

        public void Dispose()
        {
            Host.Shutdown();
            Server.StopAsync().GetAwaiter().GetResult();
        }
    }
}
