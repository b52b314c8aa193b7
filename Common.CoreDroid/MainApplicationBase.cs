using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Runtime;
using Common.Core;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using PushStandIn;

namespace Common.CoreDroid
{
    /// <summary>
    /// Base of the app's Android application object: the host of push notifications. It registers
    /// with the push service under NotificationSenderId; each data message becomes a
    /// NotificationPayload, and GetNotificationParameters decides how it is shown. A visible
    /// notification hands the payload to the app ("IncomingPayloadReceived") when the user opens
    /// it; a hidden one (the app is on screen) hands it over at once.
    /// </summary>
    public class MainApplicationBase : Application
    {
        /// <summary>
        /// Keys of a data message that the payload reads; all keys, these included, go into
        /// NotificationPayload.Payload (e.g. TASKID).
        /// </summary>
        public const string TitleKey = "title";
        public const string MessageKey = "message";
        public const string TypeKey = "type";

        // Marks the extras of an intent that carry a notification's data message.
        const string PayloadExtra = "COMMONCOREDROID_NOTIFICATION";
        const string ChannelId = "notifications";

        static int _lastNotificationId;

        protected MainApplicationBase(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        /// <summary>
        /// The sender id the app registers with at the push service.
        /// </summary>
        public string NotificationSenderId { get; set; }

        public override void OnCreate()
        {
            base.OnCreate();

            if (!string.IsNullOrEmpty(NotificationSenderId))
            {
                PushService.Register(NotificationSenderId, onDataMessage);
                Settings.SignalAboutNotifications = true;
            }
        }

        /// <summary>
        /// Title and message come from the payload; the notification is visible.
        /// </summary>
        public virtual NotificationParameters GetNotificationParameters(NotificationPayload notificationPayload)
        {
            return new NotificationParameters
            {
                Title = notificationPayload.Title,
                Message = notificationPayload.Message,
                Visible = true
            };
        }

        void onDataMessage(IDictionary<string, string> data)
        {
            // After UnsubscribePushNotifications the app takes no more notifications.
            var application = ApplicationBase.Current;
            if (application != null && !application.IsSubscribedToPushNotifications)
                return;

            var payload = createPayload(data);
            var parameters = GetNotificationParameters(payload);

            if (parameters.Visible)
                showNotification(parameters, data);
            else
                application?.ReceivePayload(payload);
        }

        void showNotification(NotificationParameters parameters, IDictionary<string, string> data)
        {
            var id = Interlocked.Increment(ref _lastNotificationId);

            var intent = new Intent(this, parameters.ActivityType);
            intent.AddFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
            intent.PutExtra(PayloadExtra, "true");
            foreach (var pair in data)
                intent.PutExtra(pair.Key, pair.Value);

            var pendingIntent = PendingIntent.GetActivity(this, id, intent, PendingIntentFlags.UpdateCurrent);

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.CreateNotificationChannel(new NotificationChannel(ChannelId, parameters.Title, NotificationImportance.Default));

            var notification = new Notification.Builder(this, ChannelId)
                .SetContentTitle(parameters.Title)
                .SetContentText(parameters.Message)
                .SetSmallIcon(parameters.Icon)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent)
                .Build();

            notificationManager.Notify(id, notification);
        }

        /// <summary>
        /// The payload of the notification the intent opens, or null when it opens none.
        /// </summary>
        internal static NotificationPayload GetPayload(Intent intent)
        {
            var extras = intent.Extras;
            if (extras == null || extras.GetString(PayloadExtra) == null)
                return null;

            return createPayload(extras.KeySet().Where(key => key != PayloadExtra).ToDictionary(key => key, key => extras.GetString(key)));
        }

        static NotificationPayload createPayload(IDictionary<string, string> data)
        {
            string title, message, type;
            data.TryGetValue(TitleKey, out title);
            data.TryGetValue(MessageKey, out message);
            data.TryGetValue(TypeKey, out type);

            NotificationInteractionType interactionType;
            if (!Enum.TryParse(type, true, out interactionType))
                interactionType = NotificationInteractionType.DEFAULT;

            return new NotificationPayload
            {
                Title = title,
                Message = message,
                NotificationInteractionType = interactionType,
                Payload = data.ToDictionary(pair => pair.Key, pair => (object)pair.Value)
            };
        }
    }
}
