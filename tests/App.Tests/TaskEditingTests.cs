/*
 * Exercises comments, attachments, task creation and editing through the app's screen, then checks
 * the results with a separate HTTP client that signs in to the server as head and reads tasks
 * back. TapAfter finds the value beside a caption; Prompt answers the prompt that an action opens.
 * Toasts captures standard output, Eventually polls for changes the app sends without waiting for
 * the reply, and TempFile writes files for the file picker under HOME. The client's session is
 * taken on the first Call and reused by the later calls in the same test instance.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using AndroidHost;
using SmartTask.View;
using Xunit;

namespace App.Tests
{
    /// <summary>Jobs 17-20: comments, attachments, creating and editing tasks.</summary>
    public class TaskEditingTests : IClassFixture<AppHost>
    {
        readonly AppHost _app;

        public TaskEditingTests(AppHost app)
        {
            _app = app;
        }

        [Fact]
        public void CommentIsSentAndShown()
        {
            _app.SignIn("mark", "mark123");
            _app.Tap("Prepare quarterly report");
            // A random six-character suffix keeps this comment apart from comments left on task 1
            // by earlier runs.
            var text = "Sales figures added " + Guid.NewGuid().ToString("N").Substring(0, 6);

            _app.Type("[ExpandableEditor \"Enter a message", text);
            // The send button is found in the same row as the message editor.
            _app.TapInRow("[ExpandableEditor \"Enter a message", "[play_arrow.png]");

            Assert.Contains("Mark Reed | " + text, _app.Screen());
            // Checked on the server with Eventually, since the comment may not be stored yet when
            // the screen shows it. The stored comment must carry the text and USERID "U2".
            Assert.True(Eventually(() => Task(1).GetProperty("COMMENTS").EnumerateArray()
                .Any(c => c.GetProperty("MESSAGE").GetString() == text && c.GetProperty("USERID").GetString() == "U2")));
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void AttachmentIsAddedOpenedAndRemoved()
        {
            _app.SignIn("mark", "mark123");
            _app.Tap("Prepare quarterly report");
            var file = TempFile("minutes.txt", "Minutes of the meeting");

            _app.Tap("Add attachment");
            Assert.Equal("Choose a file", Host.PendingDialog.Title);
            // The file picker is answered by sending "ok" followed by the path as a host command.
            _app.Execute("ok " + file);
            // The app lists the attachment under the file name, random prefix included, next to
            // the author.
            Assert.Contains(Path.GetFileName(file) + " | Mark Reed", _app.Screen());
            Assert.Contains(Attachments(1), a => a.GetProperty("FILENAME").GetString() == Path.GetFileName(file));

            // Opening: the file and its PDF copy are downloaded and the copy is shown.
            _app.Tap("report-draft.txt");
            // report-draft.txt is an attachment task 1 already has; tapping it must open the
            // AttachmentPage.
            var viewer = Assert.IsType<AttachmentPage>(_app.FrontPage);
            // The first line of the downloaded file shows the original came down, and the "%PDF"
            // start shows the displayed copy is a PDF.
            Assert.Equal("Quarterly report draft", File.ReadAllLines(viewer.ViewModel.Attachment.LocalFilePath)[0]);
            Assert.StartsWith("%PDF", File.ReadAllText(viewer.ViewModel.Uri));
            _app.Tap("previous_black");

            // The attachment is removed with the cancel icon in its own row; both the screen and
            // the server must then lose it.
            _app.TapInRow(Path.GetFileName(file) + " | Mark Reed", "[cancel_filled.png]");

            Assert.DoesNotContain(Path.GetFileName(file) + " | Mark Reed", _app.Screen());
            Assert.DoesNotContain(Attachments(1), a => a.GetProperty("FILENAME").GetString() == Path.GetFileName(file));
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void TaskIsCreatedWithAllFieldsAndMissingFieldIsRefused()
        {
            _app.SignIn("head", "head123");
            // The count before any action, so a refused Create can be shown to add nothing.
            var count = AllTasks().Length;
            _app.Tap("plus_black");
            // Tapping Create on an empty form gives a toast naming Performer, the first required
            // field.
            var toasts = Toasts(() => _app.Tap("Create"));
            Assert.Contains("[Toast] Fill in the required field: Performer", toasts);
            Assert.Equal(count, AllTasks().Length);
            // The form stays open to fill the field in.
            Assert.IsType<AddTaskPage>(_app.FrontPage);

            // Each field's value sits right after its caption on screen, so TapAfter opens that
            // field's picker.
            TapAfter("To:");
            _app.Tap("Nina Park");
            TapAfter("Participants:");
            _app.Tap("Tom Wells");
            _app.Tap("Mark Reed");
            // previous_black leaves the participants picker after two members are chosen.
            _app.Tap("previous_black");
            TapAfter("From:");
            _app.Tap("Mark Reed");
            // switch_disable turns priority on, which the server later reports as PRIORITY 1.
            _app.Tap("switch_disable");
            var due = DateTime.Today.AddDays(3).AddHours(10).AddMinutes(30);
            var remind = DateTime.Today.AddDays(2).AddHours(9);
            // The date is typed in the current culture's short format. The chosen date then shows
            // on screen as dd.MM.yyyy, and the item right after it takes the time.
            Prompt(() => TapAfter("Perform:"), due.ToString("d", CultureInfo.CurrentCulture));
            Prompt(() => TapAfter(due.ToString("dd.MM.yyyy")), "10:30");
            Prompt(() => TapAfter("Remind:"), remind.ToString("d", CultureInfo.CurrentCulture));
            Prompt(() => TapAfter(remind.ToString("dd.MM.yyyy")), "09:00");
            var file = TempFile("budget.txt", "Budget lines");
            Prompt(() => _app.Tap("clip.png"), file);
            var name = "Budget plan " + Guid.NewGuid().ToString("N").Substring(0, 6);
            // The first line of the text, the random name, becomes the task's NAME, which is used
            // below to find the task.
            _app.Type("[ExpandableEditor", name + "\nDraft the budget for next year.");
            // The participants line reads "Mark Reed, Tom Wells", even though Tom Wells was tapped
            // first.
            Assert.Contains("Mark Reed, Tom Wells", _app.Screen());
            _app.Tap("Create");

            Assert.IsType<TasksPage>(_app.FrontPage);
            // The new task is found among all tasks by its unique name and then read in full.
            var task = Task(AllTasks().Single(t => t.GetProperty("NAME").GetString() == name).GetProperty("ID").GetInt32());
            Assert.Equal("U3", task.GetProperty("PERFORMERID").GetString());
            Assert.Equal("U2", task.GetProperty("DECLARERID").GetString());
            // The two chosen participants come back as ids U2 and U4.
            Assert.Equal(new[] { "U2", "U4" }, task.GetProperty("PARTICIPANTS").EnumerateArray().Select(p => p.GetProperty("USERID").GetString()));
            Assert.Equal(1, task.GetProperty("PRIORITY").GetInt32());
            Assert.Equal(due, task.GetProperty("DATEPLAN").GetDateTime());
            Assert.Equal(remind, task.GetProperty("DATEREMIND").GetDateTime());
            Assert.Equal(name + "\nDraft the budget for next year.", task.GetProperty("DESCRIPT").GetString());
            Assert.Equal(Path.GetFileName(file), Assert.Single(task.GetProperty("ATTACHMENTS").EnumerateArray()).GetProperty("FILENAME").GetString());

            _app.Tap("task_gray");
            Assert.True(_app.Screen().Contains(name), _app.Screen());
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void TaskIsEditedAndCopiedByExample()
        {
            _app.SignIn("mark", "mark123");
            _app.Tap("outbox.png");
            _app.Tap("Fix the printer in room 12");
            // Tapping the description on the details page opens the editing form.
            _app.Tap("It jams on every second page.");
            Assert.Contains("Task editing", _app.Screen());
            var text = "It jams on every page " + Guid.NewGuid().ToString("N").Substring(0, 6);
            _app.Type("[ExpandableEditor", text);
            // Going back with previous_black stores the edit: both the details page and the server
            // then show the new text.
            _app.Tap("previous_black");

            Assert.IsType<TaskDetailsPage>(_app.FrontPage);
            Assert.Contains(text, _app.Screen());
            Assert.Equal(text, Task(6).GetProperty("DESCRIPT").GetString());

            // add_by_example opens a new task form filled from task 6, with its performer and
            // description.
            _app.Tap("add_by_example");
            var screen = _app.Screen();
            Assert.Contains("New task", screen);
            Assert.Contains("Tom Wells", screen);
            Assert.Contains(text, screen);
            _app.Tap("Create");

            Assert.IsType<TaskDetailsPage>(_app.FrontPage);
            // Task 6 is excluded because its NAME can equal the new text as well, since the title
            // follows the description's first line.
            var copy = Task(AllTasks().Single(t => t.GetProperty("ID").GetInt32() != 6 && t.GetProperty("NAME").GetString() == text).GetProperty("ID").GetInt32());
            Assert.Equal(text, copy.GetProperty("DESCRIPT").GetString());
            Assert.Equal("U4", copy.GetProperty("PERFORMERID").GetString());
            Assert.Equal("U2", copy.GetProperty("DECLARERID").GetString());
            // The copy keeps task 6's plan date and comes back with PRIORITY 1.
            Assert.Equal(Task(6).GetProperty("DATEPLAN").GetDateTime(), copy.GetProperty("DATEPLAN").GetDateTime());
            Assert.Equal(1, copy.GetProperty("PRIORITY").GetInt32());
            Assert.Empty(Host.Errors);
        }

        /// <summary>Taps the screen item right after the one showing <paramref name="caption"/> (the value beside a caption).</summary>
        void TapAfter(string caption)
        {
            // Screen lines are trimmed and take the form "N. caption".
            var lines = _app.Screen().Split('\n').Select(l => l.Trim()).ToList();
            // First throws InvalidOperationException if no line ends with the caption, which fails
            // the test right there.
            var line = lines.First(l => l.EndsWith(". " + caption));
            // The number before the first dot, plus one, is the next item: a caption at item 7
            // taps item 8.
            _app.Execute("tap " + (int.Parse(line.Substring(0, line.IndexOf('.'))) + 1));
        }

        /// <summary>Does what opens a prompt (a date, a time, the file picker's path) and answers it.</summary>
        static void Prompt(Action open, string answer)
        {
            open();
            // A prompt must be pending once open returns. After the answer, WaitIdle lets it take
            // effect, and no dialog may be left.
            Assert.Equal("prompt", Host.PendingDialog?.Kind);
            Host.PendingDialog.Type(answer);
            Host.PendingDialog.Accept();
            Host.WaitIdle();
            Assert.Null(Host.PendingDialog);
        }

        /// <summary>The toasts (the UserDialogs stand-in writes them to standard output) shown while acting.</summary>
        static string Toasts(Action act)
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                act();
            }
            finally
            {
                Console.SetOut(console);
            }
            // Unlike the SignInTests helper, this returns the whole output, so callers match the
            // "[Toast]" prefix themselves.
            return output.ToString();
        }

        // ---- the server, as an independent client sees it ----

        string _session;

        /// <summary>
        /// Each call makes a new HttpClient, so the session header is added again every time.
        /// </summary>
        JsonElement Call(string method, object args)
        {
            using var http = new HttpClient();
            // The first Call signs in as head through /LOGIN and keeps the SESSION value for later
            // calls. xUnit makes a new instance for each test, so each test signs in once.
            if (_session == null)
                _session = JsonDocument.Parse(http.PostAsJsonAsync(_app.ServiceUrl + "/LOGIN", new { LOGIN = "head", PASSWORD = "head123" }).Result
                    .Content.ReadAsStringAsync().Result).RootElement.GetProperty("SESSION").GetString();
            http.DefaultRequestHeaders.Add("X-Session", _session);
            var reply = http.PostAsJsonAsync(_app.ServiceUrl + "/" + method, args).Result;
            // A non-success status throws HttpRequestException, which fails the test at this call.
            reply.EnsureSuccessStatusCode();
            return JsonDocument.Parse(reply.Content.ReadAsStringAsync().Result).RootElement;
        }

        JsonElement Task(int id) => Call("DESKTOP.TASK.GETINFO", new { ID = id });

        JsonElement[] Attachments(int id) => Task(id).GetProperty("ATTACHMENTS").EnumerateArray().ToArray();

        /// <summary>Every task on the server (performed by anyone), as list rows.</summary>
        JsonElement[] AllTasks() => Call("SMARTTASKS.GETTASKS", new { MEMBERS = new[] { "U1", "U2", "U3", "U4" }, FOLDERID = "", TYPE = 0 }).EnumerateArray().ToArray();

        /// <summary>For what the app sends without waiting for the reply.</summary>
        static bool Eventually(Func<bool> condition)
        {
            // Checks up to 50 times, 100 ms apart (about five seconds), then one last check
            // decides the result.
            for (var i = 0; i < 50 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        static string TempFile(string name, string content)
        {
            // Written under HOME with a random eight-character prefix so runs don't collide.
            // Path.GetFileName of the returned path is the name the app shows.
            var path = Path.Combine(Environment.GetEnvironmentVariable("HOME"), Guid.NewGuid().ToString("N").Substring(0, 8) + "-" + name);
            File.WriteAllText(path, content);
            return path;
        }
    }
}
