/*
 * Drives the login page of the app host through taps, typed text and dialogs, then checks which
 * page opens and what the server's outbox holds. Settings here is Common.Core.Helpers.Settings.
 * OpenLoginPage sets the server address and clears the stored user before launching, so the login
 * page appears. Toasts swaps standard output to capture the toast lines the app writes while an
 * action runs; TaskEditingTests uses the same capture.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AndroidHost;
using Common.Core.Helpers;
using Common.Core.View;
using SmartTask.View;
using Xunit;

namespace App.Tests
{
    /// <summary>The ways to sign in on the login page.</summary>
    public class SignInTests : IClassFixture<AppHost>
    {
        readonly AppHost _app;

        public SignInTests(AppHost app)
        {
            _app = app;
        }

        /// <summary>The login page against the local server, as left by a user who signed out.</summary>
        void OpenLoginPage()
        {
            // The address is set and UserId cleared before LaunchSignedOut, so the launch reads
            // both.
            Settings.Url = _app.ServiceUrl;
            Settings.UserId = null;
            _app.LaunchSignedOut();
        }

        /// <summary>What the app shows as toasts (one line each on standard output) while it acts.</summary>
        internal static string Toasts(Action act)
        {
            var output = new StringWriter();
            var console = Console.Out;
            // TextWriter.Synchronized makes writes from several threads go into the buffer one at
            // a time.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                act();
            }
            finally
            {
                // Restored in finally, so a failing action doesn't leave the console redirected
                // for later tests.
                Console.SetOut(console);
            }
            // Only lines beginning with "[Toast]" are kept, joined with "\n".
            return string.Join("\n", output.ToString().Split('\n').Where(l => l.StartsWith("[Toast]")));
        }

        [Fact]
        public void TeamHeadSeesTeamAndPlainUserSeesOwnTasks()
        {
            _app.SignIn("head", "head123");

            Assert.IsType<TasksPage>(_app.FrontPage);
            // The head gets the team page, with one row per member and a count, e.g. "Mark Reed |
            // 1".
            Assert.Contains("Mark Reed | 1", _app.Screen());
            Assert.Contains("Nina Park | 1", _app.Screen());

            _app.SignIn("tom", "tom123");

            Assert.IsType<PersonTasksPage>(_app.FrontPage);
            // A plain user gets a single person page titled with their own name, showing only
            // their own tasks.
            Assert.Equal("Tom Wells", _app.FrontPage.Title);
            Assert.Contains("Fix the printer in room 12", _app.Screen());
            Assert.DoesNotContain("Review the supply contract", _app.Screen());
        }

        [Fact]
        public void WrongPasswordStaysOnLoginPageAndSaysSo()
        {
            var toasts = Toasts(() => _app.SignIn("mark", "wrong"));

            Assert.IsType<LoginPage>(_app.FrontPage);
            Assert.Contains("Wrong login or password", toasts);
            Assert.False(Settings.IsAutenticated);
        }

        [Fact]
        public void RememberedSignInOpensMainPageOnNextStart()
        {
            _app.SignIn("mark", "mark123");

            // Launch without signing out keeps the session, so the start skips the login page.
            _app.Launch();

            Assert.IsType<PersonTasksPage>(_app.FrontPage);
            Assert.Contains("Prepare quarterly report", _app.Screen());
        }

        [Fact]
        public void SignInBySmsTemporaryPassword()
        {
            OpenLoginPage();
            _app.Tap("phone.png");
            Assert.IsType<AltLoginPage>(_app.FrontPage);

            _app.Type("[Entry \"Login\"]", "tom");
            _app.Tap("[Button: Send password]");
            Assert.Contains("A temporary password has been sent by SMS", _app.Screen());
            var sms = SmartTaskServer.Program.Outbox.Last();
            Assert.StartsWith("SMS to +15550100004 (tom)", sms);

            // The temporary password is the run of digits that ends the SMS text, matched with
            // \d+$.
            _app.Type("[Entry \"Temporary password\"]", Regex.Match(sms, @"\d+$").Value);
            _app.Tap("[Button: Sign in]");

            Assert.IsType<PersonTasksPage>(_app.FrontPage);
            Assert.Contains("Fix the printer in room 12", _app.Screen());
        }

        [Fact]
        public void GoogleSignInByAccountEmail()
        {
            OpenLoginPage();
            _app.Tap("google.png");

            var prompt = Host.PendingDialog;
            Assert.Equal("Google", prompt.Title);
            prompt.Type("nina@smarttask.test");
            prompt.Accept();
            // WaitIdle lets the sign-in started by the dialog finish before the page is checked.
            Host.WaitIdle();

            Assert.IsType<PersonTasksPage>(_app.FrontPage);
            Assert.Equal("nina", Settings.UserLogin);
            Assert.Contains("Update the client database", _app.Screen());
        }

        [Fact]
        public void QrSignInWithScannedToken()
        {
            OpenLoginPage();
            _app.Tap("qr_code.png");

            Host.PendingDialog.Type("QR-HEAD-4F7A");
            Host.PendingDialog.Accept();
            Host.WaitIdle();

            Assert.IsType<TasksPage>(_app.FrontPage);
            // The scanned token signs in as head, so the team page opens.
            Assert.Equal("head", Settings.UserLogin);
        }

        [Fact]
        public void ForgotPasswordSendsRecoveryAndTellsUser()
        {
            OpenLoginPage();
            _app.Tap("Forgot your password?");

            var prompt = Host.PendingDialog;
            Assert.Equal("Password recovery", prompt.Title);
            prompt.Type("nina");
            prompt.Accept();
            Host.WaitIdle();

            Assert.Contains("E-mail to nina@smarttask.test (nina): password recovery", SmartTaskServer.Program.Outbox.Last());
            // The app confirms with a dialog, which must be accepted to get back to the login
            // page.
            Assert.Equal("The recovery message has been sent.", Host.PendingDialog.Message);
            Host.PendingDialog.Accept();
            Host.WaitIdle();
            Assert.IsType<LoginPage>(_app.FrontPage);
        }
    }
}
