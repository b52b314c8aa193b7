/*
 * Tests the client's web service helpers, login and settings persistence against an HttpListener
 * on a free loopback port. Each test instance starts the listener in its constructor and closes it
 * in Dispose. serve handles requests in a loop, records the method name, X-Session header and body
 * in _requests, and replies through answer, a fixed table: PING, a LOGIN that checks the password
 * and returns a session, ADD, ECHO that returns the body, and 500 for anything else. A module
 * initializer runs before any test to set HOME and to replace UserDialogs with a recording proxy.
 * A second AssemblyLoadContext reloads Common.Core to show that saved settings are read back from
 * storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.Core;
using Common.Core.Helpers;
using Common.Core.ViewModel.UrlSettingsViewModel;
using Common.Core.WebService;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CommonCore.Tests
{
    /// <summary>
    /// The client's own rules against a tiny web service on a free loopback port.
    /// </summary>
    [Collection("Settings")]
    public class WebServiceTests : IDisposable
    {
        public class Participant
        {
            public string UserId { get; set; }
            public string UserFio { get; set; }
        }

        /// <summary>Records the dialogs the helpers open instead of showing them.</summary>
        public class DialogsRecorder : DispatchProxy
        {
            /// <summary>
            /// Static and shared by every proxy instance, so tests clear it before the calls they
            /// count.
            /// </summary>
            public static readonly List<string> Calls = new List<string>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                // Records "MethodName:first argument", for example "Alert:" followed by the
                // message, and returns null for every call.
                Calls.Add(method.Name + ":" + args.FirstOrDefault());
                return null;
            }
        }

        /// <summary>
        /// Runs before any test touches the settings store, so the store lives in a fresh folder.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseFreshHome()
        {
            var home = Path.Combine(Path.GetTempPath(), "commoncore-home-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            // Installed once for the whole test assembly, so any dialog a helper opens lands in
            // DialogsRecorder.Calls and is never shown.
            UserDialogs.Instance = DispatchProxy.Create<IUserDialogs, DialogsRecorder>();
        }

        readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Set in a field initializer, so each test instance listens on its own port.
        /// </summary>
        readonly int _port = freePort();
        /// <summary>
        /// serve writes this list from a background task while tests read it, so each write takes
        /// its lock.
        /// </summary>
        readonly List<(string Path, string Session, string Body)> _requests = new List<(string, string, string)>();

        public WebServiceTests()
        {
            _listener.Prefixes.Add($"http://127.0.0.1:{_port}/");
            _listener.Start();
            // serve runs in the background, and the constructor does not wait for it.
            Task.Run(serve);
            // Points the helpers at this instance's listener, so calls that use Settings.Url reach
            // it.
            Settings.Url = ServiceUrl;
        }

        string ServiceUrl => $"http://127.0.0.1:{_port}/ws/webservice.asmx";

        /// <summary>
        /// Closing the listener makes the pending GetContextAsync throw, and serve catches that and
        /// returns.
        /// </summary>
        public void Dispose() => _listener.Close();

        async Task serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); } catch { return; }
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // The last path segment is the method, for example /ws/webservice.asmx/ECHO gives
                // ECHO.
                var method = context.Request.Url.AbsolutePath.Split('/').Last();
                lock (_requests) _requests.Add((method, context.Request.Headers["X-Session"], body));
                var (status, reply) = answer(method, body);
                context.Response.StatusCode = status;
                var bytes = System.Text.Encoding.UTF8.GetBytes(reply);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        static (int, string) answer(string method, string body)
        {
            switch (method)
            {
                case "PING": return (200, "true");
                case "LOGIN":
                    // Only the password is checked. A match returns session S-1 and the user's
                    // name, and anything else gets 401.
                    return JObject.Parse(body)["PASSWORD"]?.ToString() == "head123"
                        ? (200, "{\"SESSION\":\"S-1\",\"USERID\":\"U1\",\"USERNAME\":\"Helen Carter\"}")
                        : (401, "Wrong login or password");
                // Answers a quoted JSON string so tests can check that the client removes the
                // quotes.
                case "ADD": return (200, "\"17\"");
                case "ECHO": return (200, body);
                default: return (500, "Server failure");
            }
        }

        static int freePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public async Task WrongPasswordChangesNothingAndRightOneSignsInAndSavesTheAccount()
        {
            // Starts signed out with no login so the wrong-password step can show that nothing was
            // written.
            LoginHelper.Logout();
            Settings.UserLogin = null;

            Assert.False(await LoginHelper.Login("head", "wrong", true, ServiceUrl));
            Assert.False(Settings.IsAutenticated);
            Assert.Null(Settings.UserLogin);
            Assert.Null(Settings.Session);
            // No account is saved for this address after a refusal.
            Assert.Null(Settings.Utility.FindAccountForService(ServiceUrl));

            Assert.True(await LoginHelper.Login("head", "head123", true, ServiceUrl));
            Assert.True(Settings.IsAutenticated);
            Assert.True(Settings.RememberMe);
            Assert.Equal("head", Settings.UserLogin);
            Assert.Equal("Helen Carter", Settings.UserName);
            Assert.Equal(ServiceUrl, Settings.Url);
            var account = Settings.Utility.FindAccountForService(ServiceUrl);
            // A successful login with the remember flag stores the login and password under the
            // service address.
            Assert.Equal(("head", "head123"), (account.Login, account.Password));

            // Later calls are made in the session the login gave.
            await WebServiceHelper.Execute("ECHO", new { });
            // The session from the LOGIN reply is sent back in X-Session on later calls.
            Assert.Equal("S-1", _requests.Last(r => r.Path == "ECHO").Session);
        }

        [Fact]
        public async Task FailedCallsGiveNullAndStringRepliesAreUnquoted()
        {
            // FAIL reaches the default 500 branch, and both the typed and untyped Execute return
            // null for it.
            Assert.Null(await WebServiceHelper.Execute<List<Participant>>("FAIL", new { }));
            Assert.Null(await WebServiceHelper.Execute("FAIL", new { }));
            // "\"17\"" comes back as 17 without quotes, while the unquoted true stays as it is.
            Assert.Equal("17", await WebServiceHelper.Execute("ADD", new { }));
            Assert.Equal("true", await WebServiceHelper.Execute("PING", new { }));

            // An address where nothing listens: a connection failure also gives null.
            Settings.Url = $"http://127.0.0.1:{freePort()}/ws/webservice.asmx";
            Assert.Null(await WebServiceHelper.Execute<Dictionary<string, object>>("ECHO", new { }));
        }

        [Fact]
        public async Task DateAndParticipantsArriveIntact()
        {
            var parameters = new Dictionary<string, object>
            {
                { "DATE", new DateTime(2020, 3, 5, 14, 7, 0) },
                { "PARTICIPANTS", new List<Participant> { new Participant { UserId = "U3", UserFio = "Nina Park" } } }
            };

            var echoed = await WebServiceHelper.Execute<Dictionary<string, object>>("ECHO", parameters);

            // The date goes out in ISO form without a zone, here 2020-03-05T14:07:00.
            Assert.Contains("\"DATE\":\"2020-03-05T14:07:00\"", _requests.Last(r => r.Path == "ECHO").Body);
            // Untyped dictionary values come back as Newtonsoft JArray and JToken objects, so the
            // fields are read by name.
            var participant = ((JArray)echoed["PARTICIPANTS"]).Single();
            Assert.Equal(("U3", "Nina Park"), ((string)participant["UserId"], (string)participant["UserFio"]));
        }

        [Fact]
        public void SettingsUrlsAndAccountSurviveANewSettingsStore()
        {
            var office = new WebServiceURLViewModel { Title = "Office", WebServiceUrl = "office:80" };
            Settings.Urls = new List<WebServiceURLViewModel> { office };
            // Same object: reading Urls right after assigning it returns the assigned items.
            Assert.Same(office, Settings.Urls[0]);

            // An edited item is written back by assigning the list to itself.
            Settings.Urls[0].FullWebServiceUrl = ServiceUrl;
            Settings.Urls = Settings.Urls;
            Settings.UserLogin = "mark";
            Settings.Utility.SaveAccount(new Settings.Account { Login = "mark", Password = "mark123", ServerUrl = ServiceUrl });

            // A second load of Common.Core and the settings stand-in reads the settings file afresh.
            var fresh = new FreshLoad().LoadFromAssemblyName(typeof(Settings).Assembly.GetName())
                .GetType("Common.Core.Helpers.Settings");
            // Different Type objects show the second context loaded its own copy of Common.Core.
            Assert.NotSame(typeof(Settings), fresh);
            // Reflection is used because the reloaded types cannot be cast to the ones this test
            // was compiled against.
            object get(object target, string name) => target.GetType().GetProperty(name).GetValue(target);
            Assert.Equal("mark", fresh.GetProperty("UserLogin").GetValue(null));
            var freshUrls = (System.Collections.IList)fresh.GetProperty("Urls").GetValue(null);
            Assert.Equal(ServiceUrl, get(freshUrls[0], "FullWebServiceUrl"));
            // Utility is reached as a nested type of the reloaded Settings, and its static lookup
            // is invoked by reflection.
            var account = fresh.GetNestedType("Utility").GetMethod("FindAccountForService").Invoke(null, new object[] { ServiceUrl });
            Assert.Equal("mark123", get(account, "Password"));
        }

        class FreshLoad : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                // Only Common.Core and Plugins are loaded again from the test folder. Returning
                // null lets every other assembly come from the default context, so shared types
                // stay the same.
                return name.Name == "Common.Core" || name.Name == "Plugins" ? LoadFromAssemblyPath(path) : null;
            }
        }

        [Fact]
        public async Task CheckConnectionCompletesABareAddressAndRejectsOneThatDoesNotAnswer()
        {
            // A bare host:port is completed to the full service address, which equals ServiceUrl
            // here.
            Assert.Equal(ServiceUrl, await ConnectionHelper.CheckConnection($"127.0.0.1:{_port}"));

            DialogsRecorder.Calls.Clear();
            // An address with no listener gives an empty string and exactly one Alert dialog.
            Assert.Equal(string.Empty, await ConnectionHelper.CheckConnection($"127.0.0.1:{freePort()}"));
            Assert.Single(DialogsRecorder.Calls, c => c.StartsWith("Alert:"));
        }
    }
}
