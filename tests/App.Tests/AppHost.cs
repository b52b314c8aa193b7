// Test fixture for the app tests: the local server (stubs/SmartTaskServer) started in-process on a
// free loopback port, and the app launched through the Android stand-in host (AndroidHost.Host,
// whose top comment lists its API) as the start does: MainApplication, then MainActivity.
// Each test process gets a fresh HOME (the Personal folder: settings, local database, device
// storage); the tests of a process share it, so a test sets the settings it relies on.
using System;
using System.IO;
using System.Linq;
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

        /// <summary>Taps the first numbered screen item whose text contains <paramref name="text"/>.</summary>
        public string Tap(string text) => Execute("tap " + Number(text));

        /// <summary>Types into the first numbered screen item whose text contains <paramref name="label"/>.</summary>
        public string Type(string label, string text) => Execute($"type {Number(label)} {text}");

        /// <summary>Taps the first item after the list row showing <paramref name="row"/> that shows <paramref name="item"/> (one of that row's views or menu items).</summary>
        public string TapInRow(string row, string item)
        {
            var lines = Screen().Split('\n').Select(l => l.Trim()).Where(l => char.IsDigit(l.FirstOrDefault())).ToList();
            var line = lines.Skip(lines.FindIndex(l => l.Contains(row)) + 1).FirstOrDefault(l => l.Contains(item));
            Assert.True(lines.Any(l => l.Contains(row)) && line != null, $"No \"{item}\" in the row \"{row}\":\n{Screen()}");
            return Execute("tap " + line.Substring(0, line.IndexOf('.')));
        }

        int Number(string text)
        {
            var line = Screen().Split('\n').Select(l => l.Trim()).FirstOrDefault(l => char.IsDigit(l.FirstOrDefault()) && l.Contains(text));
            Assert.True(line != null, $"No \"{text}\" on the screen:\n{Screen()}");
            return int.Parse(line.Substring(0, line.IndexOf('.')));
        }

        /// <summary>Starts the app against the local server and signs in on the login page as a user does.</summary>
        public void SignIn(string login, string password)
        {
            Settings.Url = ServiceUrl;
            LaunchSignedOut();
            Type("[Entry \"Login\"]", login);
            Type("[Entry \"Password\"]", password);
            Tap("[Button: Sign in]");
        }

        public void Dispose()
        {
            Host.Shutdown();
            Server.StopAsync().GetAwaiter().GetResult();
        }
    }
}
