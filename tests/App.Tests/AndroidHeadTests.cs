/*
 * Checks the app's Android entry points through the host: a launch creates MainApplication and
 * MainActivity and opens the login page, push data messages reach the app either at once or
 * through a notification depending on which process is in the foreground, and a view intent with
 * the app's link scheme opens the address editor filled from the link. Delivered payloads are
 * observed by subscribing to the app's IncomingPayloadReceived message, so their order in the list
 * follows the order of delivery.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using AndroidHost;
using Common.Core;
using Common.Core.Interfaces;
using Common.Core.View;
using Common.Core.ViewModel.UrlSettingsViewModel;
using SmartTask.View;
using Xamarin.Forms;
using Xunit;

namespace App.Tests
{
    public class AndroidHeadTests : IClassFixture<AppHost>
    {
        readonly AppHost _app;

        public AndroidHeadTests(AppHost app)
        {
            _app = app;
        }

        [Fact]
        public void StartThroughMainActivityShowsLoginPage()
        {
            _app.LaunchSignedOut();

            Assert.IsType<SmartTask.Droid.MainApplication>(Host.Application);
            Assert.IsType<SmartTask.Droid.MainActivity>(Host.Activity);
            Assert.IsType<LoginPage>(_app.FrontPage);
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void PushDataMessageReachesAppAsIncomingPayload()
        {
            _app.LaunchSignedOut();
            var received = new List<NotificationPayload>();
            Host.Run(() => MessagingCenter.Subscribe<ApplicationBase, NotificationPayload>(this, "IncomingPayloadReceived", (sender, payload) => received.Add(payload)));

            // The app is on screen: no notification, the payload goes to the app at once.
            Host.Push(new Dictionary<string, string> { ["TASKID"] = "2", ["message"] = "Task changed" });
            Assert.Empty(Host.Notifications);
            // Payload values arrive as a Dictionary<string, object> keyed by the data message's
            // keys, so TASKID reads back as the string "2".
            Assert.Equal("2", ((Dictionary<string, object>)Assert.Single(received).Payload)["TASKID"]);

            // Only another package in the foreground, this one's process in the background: a
            // notification is shown and the payload waits for it.
            Host.RunningProcesses = () => new List<ActivityManager.RunningAppProcessInfo>
            {
                new ActivityManager.RunningAppProcessInfo { ProcessName = "com.other.app", Importance = Importance.Foreground },
                new ActivityManager.RunningAppProcessInfo { ProcessName = Host.Application.PackageName, Importance = Importance.Cached },
            };
            // The process list is reset to null in finally, so a failing push does not leave it
            // set for later steps.
            try
            {
                Host.Push(new Dictionary<string, string> { ["TASKID"] = "3", ["title"] = "Reminder" });
            }
            finally
            {
                Host.RunningProcesses = null;
            }
            // The title comes from the message's "title" key, and the payload waits for the
            // notification, so received still holds only one item.
            Assert.Equal("Reminder", Assert.Single(Host.Notifications).ContentTitle);
            Assert.Single(received);

            // No process list (the app counts as in the background): a notification titled with the
            // app name is shown, and opening it hands the payload over.
            Host.RunningProcesses = () => null;
            try
            {
                Host.Push(new Dictionary<string, string> { ["TASKID"] = "1", ["message"] = "New task" });
            }
            finally
            {
                Host.RunningProcesses = null;
            }
            // Notifications accumulate across pushes, so the new one sits at index 1.
            Assert.Equal(2, Host.Notifications.Count);
            var notification = Host.Notifications[1];
            Assert.Equal("SmartTask", notification.ContentTitle);
            Assert.Single(received);

            Host.OpenNotification(1);
            // Opening the notification delivers its payload, with the "message" value as Message.
            Assert.Equal(2, received.Count);
            Assert.Equal("1", ((Dictionary<string, object>)received[1].Payload)["TASKID"]);
            Assert.Equal("New task", received[1].Message);
        }

        [Fact]
        public void ConfigurationLinkOpensUrlEditor()
        {
            _app.LaunchSignedOut();
            // Swapping the scheme keeps host, port and path, and the query adds the title.
            var link = _app.ServiceUrl.Replace("http://", "smarttask.2018.syrito://") + "?title=Local";

            Host.Deliver(new Intent(Intent.ActionView, Android.Net.Uri.Parse(link)));

            var page = Assert.IsType<UrlEditPage>(_app.FrontPage);
            var urlViewModel = Assert.IsType<WebServiceURLViewModel>(page.BindingContext);
            // The editor gets back the http address rebuilt from the link, and Title comes from
            // the query.
            Assert.Equal(_app.ServiceUrl, urlViewModel.WebServiceUrl);
            Assert.Equal("Local", urlViewModel.Title);
        }
    }
}
