using System.Collections.Generic;
using AndroidHost;
using SmartTask.View;
using Xunit;
using static App.Tests.TaskListTests;

namespace App.Tests
{
    /// <summary>The task details page: paging through the list, done and back to work, a push opening a task.</summary>
    public class TaskDetailsTests : IClassFixture<AppHost>
    {
        const string Task1 = "Collect the figures of all departments", Task3 = "Paper, toner and pens";

        readonly AppHost _app;

        public TaskDetailsTests(AppHost app)
        {
            _app = app;
        }

        [Fact]
        public void DetailsPreviousAndNext()
        {
            SignIn(_app, "mark");

            Assert.Contains(Task3, _app.Tap("Order office supplies"));
            Assert.IsType<TaskDetailsPage>(_app.FrontPage);
            Assert.Contains(Task1, _app.Tap("down_black.png"));
            Assert.Contains(Task3, _app.Tap("up_black.png"));
            // The first task has no previous one.
            Assert.Contains(Task3, _app.Tap("up_black.png"));
        }

        [Fact]
        public void DoneAndReturnToWork()
        {
            SetStatus(_app, "mark", 3, "+");
            SignIn(_app, "mark");
            _app.Tap("Order office supplies");

            var list = _app.Tap("Return to work");
            Assert.IsType<PersonTasksPage>(_app.FrontPage);
            Assert.Equal("", Status(_app, 3));
            Assert.Contains("Order office supplies | [next_black.png] | From: Helen Carter | Expired", list);

            Assert.Contains("Task returned to work", _app.Tap("Order office supplies"));
            list = _app.Tap("Mark as done");
            Assert.IsType<PersonTasksPage>(_app.FrontPage);
            Assert.Equal("+", Status(_app, 3));
            Assert.Contains("Order office supplies | [next_black.png] | From: Helen Carter | Done", list);
        }

        [Fact]
        public void PushOpensTask()
        {
            SignIn(_app, "mark");

            Host.Push(new Dictionary<string, string> { ["TASKID"] = "1", ["message"] = "Task changed" });
            Assert.IsType<TaskDetailsPage>(_app.FrontPage);
            Assert.Contains(Task1, _app.Screen());
            _app.Execute("back");
            // At the root of the task list the back key is swallowed: the app stays signed in.
            _app.Execute("back");

            // An ACTION message asks first.
            Host.Push(new Dictionary<string, string> { ["TASKID"] = "3", ["message"] = "Look at it", ["type"] = "ACTION" });
            var dialog = Host.PendingDialog;
            Assert.Equal("Look at it", dialog.Message);
            Assert.Equal(new[] { "Show", "Cancel" }, dialog.Buttons);
            Assert.IsType<PersonTasksPage>(_app.FrontPage);
            dialog.Accept();
            Host.WaitIdle();
            Assert.IsType<TaskDetailsPage>(_app.FrontPage);
            Assert.Contains(Task3, _app.Screen());

            // In the background (the Home key) a push shows a notification; tapping it opens the task.
            _app.Execute("back");
            Assert.Contains("== Home screen ==", _app.Execute("home"));
            Host.Push(new Dictionary<string, string> { ["TASKID"] = "1", ["message"] = "Task changed" });
            Assert.Contains("[Notification] SmartTask: Task changed", _app.Screen());
            _app.Tap("[Notification]");
            Assert.IsType<TaskDetailsPage>(_app.FrontPage);
            Assert.Contains(Task1, _app.Screen());

            // Started again with the session kept, the main page is the root: a push still opens the task.
            _app.Launch();
            Assert.Empty(_app.FrontPage.Navigation.ModalStack);
            Host.Push(new Dictionary<string, string> { ["TASKID"] = "3", ["message"] = "Task changed" });
            Assert.IsType<TaskDetailsPage>(_app.FrontPage);
            Assert.Contains(Task3, _app.Screen());
        }
    }
}
