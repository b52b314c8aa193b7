/*
 * Checks the app's own rules against the running app host, which the xUnit fixture shares across
 * the class: how StatusHelper and DateHelper turn a task's status and dates into a label and a
 * colour, how Settings stores and clears its lists, how the task form validates and what it sends,
 * and how task details are split into groups. The settings test reaches into Settings' private
 * static fields to force fresh reads. The form tests drive view models through Host.Run and
 * Host.RunAsync, then read the result back from the server with Server from TaskListTests, signed
 * in as mark. Most tests start with SignIn or LaunchSignedOut, so each works from a known state
 * whichever test ran before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using AndroidHost;
using Common.Core.Model;
using SmartTask.Helpers;
using SmartTask.Model;
using SmartTask.Properties;
using SmartTask.Repository;
using SmartTask.ViewModel;
using Xamarin.Forms;
using Xunit;
using static App.Tests.TaskListTests;

namespace App.Tests
{
    /// <summary>The app's own rules the jobs rest on: status and date colour, settings, the task form, the details groups.</summary>
    public class AppRulesTests : IClassFixture<AppHost>
    {
        /// <summary>
        /// The host is created once by xUnit for the whole class and shared by its tests, so each
        /// test begins by launching or signing in.
        /// </summary>
        readonly AppHost _app;

        public AppRulesTests(AppHost app)
        {
            _app = app;
        }

        [Fact]
        public void StatusIsDoneCancelledExpiredOrOpen()
        {
            // The local builder adds days to now, so -1 gives a plan date in the past and 1 gives
            // one in the future.
            TaskItem task(string status, int days) => new TaskItem { Status = status, DatePlan = DateTime.Now.AddDays(days) };

            // "+" gives Done even with a past date, and "-" gives Cancelled even with a future
            // one: the status mark wins over the date.
            Assert.Equal(Resources.Done, StatusHelper.GetStatusString(task("+", -1)));
            Assert.Equal(Resources.Cancelled, StatusHelper.GetStatusString(task("-", 1)));
            // An empty status with a past date reads Expired when the second argument is true.
            Assert.Equal(Resources.Expired, StatusHelper.GetStatusString(task("", -1), true));
            // With a future date the label depends on the second argument: PerformTo without it,
            // InWork with true.
            Assert.Equal(Resources.PerformTo, StatusHelper.GetStatusString(task("", 1)));
            Assert.Equal(Resources.InWork, StatusHelper.GetStatusString(task("", 1), true));
        }

        [Fact]
        public void DateColourIsDoneOverdueUrgentOrPlain()
        {
            // Every case takes its offset from this one captured now, so the cases near a boundary
            // can't drift while the asserts run.
            var now = DateTime.Now;

            // With the second argument true, the result is the done colour even though the date is
            // past.
            Assert.Equal(Color.FromHex("#91C04F"), DateHelper.GetDateColor(now.AddDays(-1), true));
            // A date only one minute in the past, not done, already takes the overdue colour.
            Assert.Equal(Color.FromHex("#E84855"), DateHelper.GetDateColor(now.AddMinutes(-1), false));
            Assert.Equal(Color.FromHex("#F9CC00"), DateHelper.GetDateColor(now.AddHours(1), false));
            // The urgent window is pinned from both sides: three days less an hour still gets the
            // urgent colour, and three days plus an hour gets the plain one.
            Assert.Equal(Color.FromHex("#F9CC00"), DateHelper.GetDateColor(now.AddDays(3).AddHours(-1), false));
            Assert.Equal(Color.FromHex("#848484"), DateHelper.GetDateColor(now.AddDays(3).AddHours(1), false));
        }

        [Fact]
        public void SettingsKeepParticipantsAndFoldersAndClearResetsThem()
        {
            _app.LaunchSignedOut();
            Settings.Participants = new List<Member> { new Member { UserId = "U3" }, new Member { UserId = "U4" } };
            Settings.Folders = new List<Folder> { new Folder("", "All", 5), new Folder("DONE", "Done", 2) };
            Settings.CurrentFolder = new Folder("DONE", "Done", 2);

            // Without dropping the in-memory copies, the reads could return the very objects just
            // assigned and prove nothing about what was stored.
            ForgetReadValues();
            Assert.Equal(new[] { "U3", "U4" }, Settings.Participants.Select(m => m.UserId));
            // Each folder is compared as code/name/count, so the empty code of the first folder
            // shows as a leading slash: "/All/5".
            Assert.Equal(new[] { "/All/5", "DONE/Done/2" }, Settings.Folders.Select(f => $"{f.Code}/{f.Name}/{f.Count}"));
            Assert.Equal("DONE/Done", Settings.CurrentFolder.Code + "/" + Settings.CurrentFolder.Name);

            Common.Core.Helpers.Settings.UserId = "U2";
            Settings.Head = "U1";
            // UserId lives in Common.Core.Helpers.Settings and Head in SmartTask's Settings; Clear
            // is expected to reset both.
            Settings.Clear();
            ForgetReadValues();
            Assert.Null(Common.Core.Helpers.Settings.UserId);
            Assert.Null(Settings.Head);
            // The null-coalescing lets each list read back as either null or empty after Clear.
            Assert.Empty(Settings.Participants ?? new List<Member>());
            Assert.Empty(Settings.Folders ?? new List<Folder>());
            // After Clear, the current folder falls back to an empty code with the localized All
            // name rather than null.
            Assert.Equal("/" + Resources.All, Settings.CurrentFolder.Code + "/" + Settings.CurrentFolder.Name);
        }

        /// <summary>Drops what Settings keeps in memory, so the next reads find only what is stored, as after a restart.</summary>
        static void ForgetReadValues()
        {
            // If one of these names changes, GetField returns null and SetValue throws
            // NullReferenceException, so the names must match the fields in Settings. Null works
            // as the target because the fields are static.
            foreach (var name in new[] { "_participants", "_folders", "_currentFolder" })
                typeof(Settings).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void RequiredFieldCheckNamesFirstEmptyField()
        {
            _app.LaunchSignedOut();
            // A Contact with only a Name counts as no performer, so the first message names the
            // performer.
            var form = Host.Run(() => new AddTaskPageViewModel { Performer = new Contact { Name = "Guest" } });
            string check() => Host.Run(() => form.CheckRequiredFields()?.ErrorMessage);

            Assert.Equal(string.Format(Resources.RequiredFieldIsEmpty, Resources.Performer), check());
            // The date comes before the description, which is empty too.
            Host.Run(() => form.Performer = new Contact("U3"));
            Assert.Equal(string.Format(Resources.RequiredFieldIsEmpty, Resources.PerformDate), check());
            // A description of only spaces and a line break still counts as empty, so the
            // description error comes next.
            Host.Run(() => { form.DoneDate = DateTime.Today; form.Description = " \n "; });
            Assert.Equal(string.Format(Resources.RequiredFieldIsEmpty, Resources.TaskDescription), check());
            Host.Run(() => form.Description = "Call");
            // With all three fields filled, the check returns null, and the ?. operator then makes
            // check yield null.
            Assert.Null(check());
        }

        [Fact]
        public void AddAndEditSendTitleParticipantsPriorityAndUnsetReminder()
        {
            _app.SignIn("mark", "mark123");
            // Built as mark. The description starts with a blank line and leading spaces, and one
            // participant has a name but no id.
            var added = Host.Run(() => new AddTaskPageViewModel
            {
                Performer = new Contact("U4"),
                Participants = new List<Contact> { new Contact("U3") { Name = "Nina Park" }, new Contact { Name = "Guest" } },
                DoneDate = DateTime.Today.AddDays(4),
                DoneTime = new TimeSpan(11, 15, 0),
                Description = "\n  Call the supplier\nAsk about the delivery",
            });
            Assert.True(Host.RunAsync(() => added.AddTask()).Result.Success);

            var task = Task(added.Id);
            // The title is the first non-blank line of the description, trimmed: "\n  Call the
            // supplier\n…" gives "Call the supplier".
            Assert.Equal("Call the supplier", task.GetProperty("NAME").GetString());
            // A participant without an id is still sent, with an empty USERID beside its name.
            Assert.Equal(new[] { "U3/Nina Park", "/Guest" }, task.GetProperty("PARTICIPANTS").EnumerateArray()
                .Select(p => p.GetProperty("USERID").GetString() + "/" + p.GetProperty("USERFIO").GetString()));
            // DATEPLAN joins DoneDate and DoneTime: today plus four days, at 11:15.
            Assert.Equal(DateTime.Today.AddDays(4).AddHours(11).AddMinutes(15), task.GetProperty("DATEPLAN").GetDateTime());
            // No reminder was set, so DATEREMIND comes back as DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, task.GetProperty("DATEREMIND").GetDateTime());
            Assert.Equal(0, task.GetProperty("PRIORITY").GetInt32());

            // An edit keeps the task's own title while the description is unchanged.
            var details = Host.RunAsync(() => TaskRepository.GetTaskDetails(6)).Result;
            // FillData loads task 6 into a fresh form. IsPriority is cleared before saving, so
            // PRIORITY reads 0 afterwards.
            var edited = Host.Run(() =>
            {
                var form = new AddTaskPageViewModel();
                form.FillData(details, false);
                form.IsPriority = false;
                return form;
            });
            Assert.True(Host.RunAsync(() => edited.SaveTask()).Result.Success);
            // The description was not touched, so NAME stays the task's stored title.
            Assert.Equal("Fix the printer in room 12", Task(6).GetProperty("NAME").GetString());
            Assert.Equal(0, Task(6).GetProperty("PRIORITY").GetInt32());

            Host.Run(() => edited.Description = "Replace the drum\nIt jams on every second page.");
            Assert.True(Host.RunAsync(() => edited.SaveTask()).Result.Success);
            // Once the description changes, the saved title follows its first line.
            Assert.Equal("Replace the drum", Task(6).GetProperty("NAME").GetString());
            Assert.Empty(Host.Errors);
        }

        /// <summary>
        /// Reads a task back from the server through TaskListTests.Server as mark, apart from the
        /// app's own state.
        /// </summary>
        JsonElement Task(int id) => JsonDocument.Parse(Server(_app, "mark", "DESKTOP.TASK.GETINFO", new { ID = id })).RootElement;

        [Fact]
        public void DetailsAreGroupedIntoAttachmentsDiscussionAndHistory()
        {
            _app.SignIn("mark", "mark123");
            // No task list to page through (Tasks unset): both arrows are grey.
            var details = Host.Run(() => new TaskDetailsPageViewModel { Id = 2 });
            Host.RunAsync(() => details.LoadTaskDetails()).Wait();
            Assert.Equal(Color.FromHex("#BCBCBC"), details.NextArrowColor);

            // The groups come in a fixed order: attachments, discussion, history.
            Assert.Equal(new[] { Resources.Attachments, Resources.Discussion, Resources.TaskChanges }, details.Groups.Select(g => g.Name));
            // An empty group shows a NoItems row with its text, followed by the add row.
            Assert.Equal(new[] { "NoItems:" + Resources.NoAttachments, "AddAttachment" }, Rows(details.AttachmentsGroup));
            Assert.Equal(new[] { "NoItems:" + Resources.NoMessages, "AddComment" }, Rows(details.DiscussionGroup));
            // The history group has neither a placeholder nor an add row; task 2 gives exactly one
            // history item.
            Assert.Equal(new[] { "HistoryItem" }, Rows(details.HistoryGroup));

            // A task with an attachment and comments; the rows of the task before are gone.
            Host.Run(() => details.Id = 1);
            Host.RunAsync(() => details.LoadTaskDetails()).Wait();
            Assert.Equal(new[] { "Attachment", "AddAttachment" }, Rows(details.AttachmentsGroup));
            Assert.Equal(new[] { "Comment", "Comment", "AddComment" }, Rows(details.DiscussionGroup));

            // Removing the only attachment puts the placeholder back before the add row.
            var ndor = details.AttachmentsGroup.OfType<AttachmentViewModel>().Single().Ndor;
            Host.Run(() => details.RemoveAttachment(ndor));
            Assert.Equal(new[] { "NoItems:" + Resources.NoAttachments, "AddAttachment" }, Rows(details.AttachmentsGroup));
            Assert.Empty(Host.Errors);
        }

        /// <summary>
        /// Turns each row into its view model's type name without "ViewModel", adding ":" and the
        /// text for a NoItems row. ToList takes a snapshot, so later changes to the group can't
        /// alter a list already compared.
        /// </summary>
        static IEnumerable<string> Rows(DetailsGroupViewModel group) =>
            group.Select(r => r.GetType().Name.Replace("ViewModel", "") + (r is NoItemsViewModel n ? ":" + n.Text : "")).ToList();
    }
}
