/*
 * Drives the app through its UI against the fixture's local server to check the service address
 * list (add, scan, edit, delete, choose), switching between services with a saved account for
 * each, changing the password, signing out and the update check. Every step goes through AppHost's
 * Tap, Type and TapInRow, which pick items by their text in the numbered screen dump, so the
 * asserted strings depend on how rows render, such as "Title | address". All tests in the class
 * share one AppHost, so each test first sets the Settings it relies on or launches signed out.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AndroidHost;
using Common.Core;
using Common.Core.Helpers;
using Common.Core.ViewModel.UrlSettingsViewModel;
using SmartTask.View;
using Xamarin.Forms;
using Xunit;

namespace App.Tests
{
    /// <summary>Service addresses, accounts and the side menu's common actions.</summary>
    public class AccountTests : IClassFixture<AppHost>
    {
        /// <summary>
        /// One local server and app host, given by xUnit and shared by every test in this class.
        /// </summary>
        readonly AppHost _app;

        public AccountTests(AppHost app)
        {
            _app = app;
        }

        /// <summary>Opens the side menu's common panel (services and footer).</summary>
        void OpenCommonMenu()
        {
            // The arrow is found by its text on the current screen, so the menu has to be open
            // before it can be tapped.
            _app.Tap("menu.png");
            _app.Tap("arrow_down");
        }

        /// <summary>Long-presses the address row with the title and chooses Delete or Edit.</summary>
        void AddressAction(string title, bool delete)
        {
            // Rows render as "Title | address", so adding " | " stops a title from matching a row
            // that only contains it in its address; TapInRow then taps the first matching menu
            // item listed after that row.
            _app.TapInRow(title + " | ", delete ? "[Menu: Delete]" : "[Menu: Edit]");
        }

        [Fact]
        public void AddScanEditDeleteAndChooseAddress()
        {
            // An empty saved list makes the later Settings.Urls checks count only the addresses
            // this test adds, and a Url other than the local server lets the last step show that
            // choosing an address is what writes Settings.Url.
            Settings.Urls = new List<WebServiceURLViewModel>();
            Settings.Url = "https://smarttask.example/ws/webservice.asmx";
            _app.LaunchSignedOut();
            // Only host and port are typed for the local server, so the final assertions show that
            // the stored full address ends up equal to the fixture's ServiceUrl.
            var port = new System.Uri(_app.ServiceUrl).Port;

            _app.Tap("Settings");
            _app.Tap("plus_black.png");
            _app.Type("[Entry \"Title\"]", "Local");
            _app.Type("[Entry \"Web service address\"]", "127.0.0.1:" + port);
            // Leaving the editor with the back icon is what stores the new row.
            _app.Tap("previous_black.png");

            // A second typed address, not checked yet either, is kept too.
            _app.Tap("plus_black.png");
            _app.Type("[Entry \"Title\"]", "Other");
            _app.Type("[Entry \"Web service address\"]", "127.0.0.1:9");
            _app.Tap("previous_black.png");
            Assert.Contains("Other | 127.0.0.1:9", _app.Screen());

            _app.Tap("plus_black.png");
            _app.Tap("[Button: Scan QR code]");
            // The scan is answered by typing text into the pending dialog and accepting it;
            // WaitIdle lets the app finish handling the result before the screen is read.
            Host.PendingDialog.Type("http://127.0.0.1:9/ws/webservice.asmx");
            Host.PendingDialog.Accept();
            Host.WaitIdle();
            Assert.Contains("http://127.0.0.1:9/ws/webservice.asmx", _app.Screen());
            _app.Type("[Entry \"Title\"]", "Scanned");
            _app.Tap("previous_black.png");
            // Both entries are listed with their addresses as entered: the typed one without a
            // scheme, the scanned one as a full URL.
            Assert.Contains("Local | 127.0.0.1:" + port, _app.Screen());
            Assert.Contains("Scanned | http://127.0.0.1:9/ws/webservice.asmx", _app.Screen());

            // Editing changes only the title, and the row keeps the scanned address, which
            // Settings.Urls reflects as well.
            AddressAction("Scanned", delete: false);
            _app.Type("[Entry \"Title\"]", "Branch");
            _app.Tap("previous_black.png");
            Assert.Contains("Branch | http://127.0.0.1:9", _app.Screen());
            Assert.Contains(Settings.Urls, u => u.Title == "Branch");

            AddressAction("Branch", delete: true);
            AddressAction("Other", delete: true);
            Assert.DoesNotContain("127.0.0.1:9/", _app.Screen());
            Assert.Equal(new[] { "Local" }, Settings.Urls.Select(u => u.Title));

            // Choosing an address with no account for it opens the login page.
            _app.Tap("Local");
            Assert.IsType<LoginPage>(_app.FrontPage);
            Assert.Equal(_app.ServiceUrl, Settings.Url);
            Assert.Equal(_app.ServiceUrl, Settings.Urls.Single().FullWebServiceUrl);
        }

        [Fact]
        public void SwitchToAnotherServiceAndAddLoginForIt()
        {
            // A second server on its own free port gives the app a service with no saved account;
            // the finally block stops it even when an assertion fails.
            var second = SmartTaskServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
            second.StartAsync().GetAwaiter().GetResult();
            try
            {
                var secondUrl = SmartTaskServer.Program.ServiceUrl(second);
                // Closed has no FullWebServiceUrl and uses the same port as the address the first
                // test expects to fail.
                Settings.Urls = new List<WebServiceURLViewModel>
                {
                    new WebServiceURLViewModel { Title = "Main", WebServiceUrl = _app.ServiceUrl, FullWebServiceUrl = _app.ServiceUrl },
                    new WebServiceURLViewModel { Title = "Second", WebServiceUrl = secondUrl, FullWebServiceUrl = secondUrl },
                    new WebServiceURLViewModel { Title = "Closed", WebServiceUrl = "http://127.0.0.1:9/ws/webservice.asmx" },
                };
                // SignIn points Settings.Url at the fixture's server, so the session starts on
                // Main with mark's account.
                _app.SignIn("mark", "mark123");
                OpenCommonMenu();

                // A service that does not answer: each tap checks it again.
                for (var i = 0; i < 2; i++)
                {
                    // Accepting the dialog and waiting for idle each round lets the next tap reach
                    // the menu; a missing dialog gives a null message and fails StartsWith.
                    _app.Tap("Closed");
                    Assert.StartsWith("Unable to connect", Host.PendingDialog?.Message);
                    Host.PendingDialog.Accept();
                    Host.WaitIdle();
                }

                // The second service has no login yet: the account-adding login page opens.
                _app.Tap("Second");
                // The cast fails the test if anything other than the login page is in front.
                Assert.True(((LoginPage)_app.FrontPage).ViewModel.IsAccountAdding);
                _app.Type("[Entry \"Login\"]", "tom");
                _app.Type("[Entry \"Password\"]", "tom123");
                _app.Tap("[Button: Sign in]");

                Assert.IsType<PersonTasksPage>(_app.FrontPage);
                Assert.Contains("Fix the printer in room 12", _app.Screen());
                // Signing in with the added account makes Second the current service, and the menu
                // shows the user and the service title in parentheses.
                Assert.Equal(secondUrl, Settings.Url);
                _app.Tap("menu.png");
                Assert.Contains("Tom Wells", _app.Screen());
                Assert.Contains("(Second)", _app.Screen());

                // Back to the first service with its saved account.
                _app.Tap("arrow_down");
                // The list shows a saved account as "Title | login"; choosing it switches without
                // a login page and restores mark's URL, login and tasks.
                Assert.Contains("Main | mark", _app.Screen());
                _app.Tap("Main");

                Assert.Equal(_app.ServiceUrl, Settings.Url);
                Assert.Equal("mark", Settings.UserLogin);
                Assert.Contains("Prepare quarterly report", _app.Screen());
                _app.Tap("menu.png");
                Assert.Contains("(Main)", _app.Screen());
            }
            finally
            {
                second.StopAsync().GetAwaiter().GetResult();
            }
        }

        [Fact]
        public void ChangePasswordRefusesWrongOldOneAndTakesRightOne()
        {
            _app.SignIn("nina", "nina123");
            OpenCommonMenu();
            _app.Tap("Change password");
            _app.Type("[Entry \"Old password\"]", "wrong");
            _app.Type("[Entry \"New password\"]", "nina456");
            _app.Type("[Entry \"Confirm the new password\"]", "nina456");
            _app.Tap("[Button: Change]");
            // A wrong old password keeps the change page open; only the old field is retyped next,
            // so the test relies on the other two fields keeping their text.
            Assert.IsType<ChangePasswordPage>(_app.FrontPage);

            _app.Type("[Entry \"Old password\"]", "nina123");
            var toasts = SignInTests.Toasts(() => _app.Tap("[Button: Change]"));
            Assert.IsType<PersonTasksPage>(_app.FrontPage);
            // The expected text comes from the app's resources, so the check holds whatever the
            // wording.
            Assert.Contains(SmartTask.Properties.Resources.PasswordChanged, toasts);

            // Signing in with the new password shows that the server stored it.
            _app.SignIn("nina", "nina456");
            Assert.IsType<PersonTasksPage>(_app.FrontPage);
        }

        [Fact]
        public void ExitSignsOutToLoginPage()
        {
            _app.SignIn("mark", "mark123");
            var loggedOut = 0;
            // The subscription counts UserLogout messages sent by an ApplicationBase, and exactly
            // one must arrive after the confirmation.
            Host.Run(() => MessagingCenter.Subscribe<ApplicationBase>(this, "UserLogout", sender => loggedOut++));
            OpenCommonMenu();

            _app.Tap("Exit");
            Assert.Equal("Do you really want to sign out?", Host.PendingDialog.Message);
            Host.PendingDialog.Accept();
            Host.WaitIdle();

            Assert.IsType<LoginPage>(_app.FrontPage);
            Assert.Equal(1, loggedOut);
            Assert.False(Settings.IsAutenticated);
            // Signing out also drops the saved account for this service, not just the
            // authenticated flag.
            Assert.Null(Settings.Utility.FindAccountForService(_app.ServiceUrl));
        }

        [Fact]
        public void UpdateCheckEndsOnUnableToConnect()
        {
            _app.SignIn("mark", "mark123");
            OpenCommonMenu();

            // The 20-second bound fails the test if the update check waits out a long timeout; it
            // must end in the unable-to-connect toast and leave no dialog open.
            var clock = Stopwatch.StartNew();
            var toasts = SignInTests.Toasts(() => _app.Tap("Check for updates"));

            Assert.True(clock.Elapsed.TotalSeconds < 20, "the update check hung");
            Assert.Contains(SmartTask.Properties.Resources.UnableConnectToUpdateServer, toasts);
            Assert.Null(Host.PendingDialog);
        }
    }
}
