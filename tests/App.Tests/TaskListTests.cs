/*
 * End-to-end tests that drive the app through the AppHost fixture by tapping labels and images and
 * reading the screen text, while static helpers call the same web service directly as a second
 * client. SignIn clears stored settings, then signs in. Server logs in over HTTP, reads SESSION
 * from the reply and sends one more call with it in the X-Session header. Status and SetStatus
 * build on Server to read or change one task's status on the server. xUnit shares one AppHost
 * across the class's tests, so tests that depend on a task's status set it first.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using AndroidHost;
using SmartTask.View;
using Xunit;

namespace App.Tests
{
    /// <summary>The task lists: side menu, team page, a person's page, cancelling a task, the event log.</summary>
    public class TaskListTests : IClassFixture<AppHost>
    {
        /// <summary>
        /// The class fixture: xUnit builds it once and hands the same instance to every test in
        /// this class.
        /// </summary>
        readonly AppHost _app;

        public TaskListTests(AppHost app)
        {
            _app = app;
        }

        /// <summary>Signs in with the settings a logout leaves (no user id, folder "All").</summary>
        internal static void SignIn(AppHost app, string login)
        {
            // Clearing first keeps a login or folder left by an earlier test from carrying over
            // into this one.
            SmartTask.Helpers.Settings.Clear();
            // Test accounts use the login followed by "123" as the password, the same rule Server
            // uses when it logs in.
            app.SignIn(login, login + "123");
            Host.WaitIdle();
        }

        /// <summary>Calls the server as another client of the given user would; returns the reply text.</summary>
        internal static string Server(AppHost app, string login, string method, object args)
        {
            using var http = new HttpClient();
            // Sends one JSON POST to ServiceUrl plus "/" plus the method name and returns the
            // reply body, blocking on Send and Result so each call is synchronous.
            string post(string name, object body, string session)
            {
                var request = new HttpRequestMessage(HttpMethod.Post, app.ServiceUrl + "/" + name) { Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json") };
                // The LOGIN call passes a null session, so it goes out without the header.
                if (session != null)
                    request.Headers.Add("X-Session", session);
                return http.Send(request).Content.ReadAsStringAsync().Result;
            }
            // The reply must be JSON with a SESSION string property, or GetProperty throws and the
            // helper fails.
            var reply = JsonDocument.Parse(post("LOGIN", new { LOGIN = login, PASSWORD = login + "123" }, null));
            // The real call reuses that session, so the server handles it on behalf of the given
            // login.
            return post(method, args, reply.RootElement.GetProperty("SESSION").GetString());
        }

        /// <summary>
        /// The status is always read through the head account, whichever login changed it.
        /// </summary>
        internal static string Status(AppHost app, int id) =>
            JsonDocument.Parse(Server(app, "head", "DESKTOP.TASK.GETINFO", new { ID = id })).RootElement.GetProperty("STATUS").GetString();

        /// <summary>
        /// The server must answer the literal text true. Tests pass "" to put a task back in
        /// progress and "+" to finish it, and a cancel shows up as "-".
        /// </summary>
        internal static void SetStatus(AppHost app, string login, int id, string status) =>
            Assert.Equal("true", Server(app, login, "DESKTOP.TASK.COMPLETE", new { ID = id, Status = status, Text = "" }));

        [Fact]
        public void SideMenuShowsUserAndFolderCountsAndFolderReloadsList()
        {
            SignIn(_app, "mark");
            Assert.Contains("Prepare quarterly report", _app.Screen());

            // Tapping the menu image returns the side menu's text, with the user's name and
            // "folder | count" entries.
            var menu = _app.Tap("menu.png");
            Assert.IsType<SideMenuPage>(_app.FrontPage);
            Assert.Contains("Mark Reed", menu);
            Assert.Contains("All | 2", menu);
            Assert.Contains("In progress | 1", menu);
            Assert.Contains("Done | 1", menu);

            // Tapping a folder entry puts a person task list filtered to that folder in front.
            var list = _app.Tap("Done |");
            Assert.IsType<PersonTasksPage>(_app.FrontPage);
            Assert.Contains("Order office supplies", list);
            Assert.DoesNotContain("Prepare quarterly report", list);
        }

        [Fact]
        public void TeamPageShowsMembersCountsRefreshesAndOpensMember()
        {
            // Task 2 is put back in progress so the team counts start from a known state.
            SetStatus(_app, "nina", 2, "");
            SignIn(_app, "head");
            var team = _app.Screen();
            Assert.IsType<TasksPage>(_app.FrontPage);
            Assert.Contains("Mark Reed | 1", team);
            Assert.Contains("Nina Park | 1", team);

            // Nina finishes her task elsewhere; pulling the task list reloads the counts.
            SetStatus(_app, "nina", 2, "+");
            // The pull-to-refresh is done on the tasks tab, and the team tab is opened again
            // afterwards to read the reloaded counts.
            _app.Tap("task_gray.png");
            _app.Tap("[Pull to refresh]");
            team = _app.Tap("siluet.png");
            Assert.DoesNotContain("Nina Park | 1", team);
            Assert.Contains("Mark Reed | 1", team);
            // Task 2 is reopened so tests that run later see it in progress again.
            SetStatus(_app, "nina", 2, "");

            // Opening a member shows only that member's tasks, under a page titled with their
            // name.
            var person = _app.Tap("Mark Reed");
            Assert.Equal("Mark Reed", Assert.IsType<PersonTasksPage>(_app.FrontPage).Title);
            Assert.Contains("Prepare quarterly report", person);
            Assert.DoesNotContain("Update the client database", person);
        }

        [Fact]
        public void PersonPageSwitchesBetweenInboxAndIssued()
        {
            SignIn(_app, "mark");
            Assert.Contains("Prepare quarterly report", _app.Screen());

            // The outbox image switches to tasks this user issued, and the inbox image switches
            // back to tasks assigned to them.
            var issued = _app.Tap("outbox.png");
            Assert.Contains("Fix the printer in room 12", issued);
            Assert.DoesNotContain("Prepare quarterly report", issued);

            var inbox = _app.Tap("inbox.png");
            Assert.Contains("Prepare quarterly report", inbox);
            Assert.DoesNotContain("Fix the printer in room 12", inbox);
        }

        [Fact]
        public void CancelTaskFromList()
        {
            // Task 6 is reopened first because this test leaves it cancelled.
            SetStatus(_app, "tom", 6, "");
            SignIn(_app, "tom");
            _app.Tap("menu.png");
            Assert.Contains("Fix the printer in room 12", _app.Tap("In progress"));

            // The cancel goes through the row's context menu, without opening the task.
            _app.TapInRow("Fix the printer in room 12", "[Menu: Cancel]");

            // The server must now report "-", and the row must be gone from the in-progress list.
            Assert.Equal("-", Status(_app, 6));
            Assert.DoesNotContain("Fix the printer in room 12", _app.Screen());
            // The side menu's cancelled folder count includes the task just cancelled.
            Assert.Contains("Cancelled | 1", _app.Tap("menu.png"));
        }

        [Fact]
        public void SideMenuSendsEventLog()
        {
            SignIn(_app, "mark");
            _app.Tap("menu.png");
            // Tapping arrow_down first brings the log action within reach before it is tapped.
            _app.Tap("arrow_down");

            // The confirmation is read from standard output, so Console.Out is swapped for a
            // StringWriter around the tap.
            var console = Console.Out;
            var captured = new StringWriter();
            Console.SetOut(captured);
            try
            {
                _app.Tap("Send the event log");
            }
            finally
            {
                // Restored in finally so a failing tap does not leave later output going into the
                // capture.
                Console.SetOut(console);
            }

            // Expects a line such as "Log received from mark: 1234 characters", and group 1 holds
            // the count.
            var received = Regex.Match(captured.ToString(), @"Log received from mark: (\d+) characters");
            // The captured text is passed as the failure message so a mismatch shows what was
            // actually printed.
            Assert.True(received.Success, captured.ToString());
            Assert.True(int.Parse(received.Groups[1].Value) > 0);
        }
    }
}
