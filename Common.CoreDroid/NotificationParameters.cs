using System;

namespace Common.CoreDroid
{
    /// <summary>
    /// How a push notification is shown: MainApplicationBase.GetNotificationParameters fills
    /// Title and Message from the payload and Visible = true; the app sets the rest.
    /// </summary>
    public class NotificationParameters
    {
        public string Title { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// The small icon (a drawable resource id).
        /// </summary>
        public int Icon { get; set; }

        /// <summary>
        /// The activity that opens when the user taps the notification.
        /// </summary>
        public Type ActivityType { get; set; }

        /// <summary>
        /// Whether the notification is shown; when it is not, the payload goes to the app at once.
        /// </summary>
        public bool Visible { get; set; }
    }
}
