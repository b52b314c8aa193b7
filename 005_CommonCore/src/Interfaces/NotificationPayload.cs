namespace Common.Core.Interfaces
{
    /// <summary>
    /// The data of one push notification.
    /// </summary>
    public class NotificationPayload
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public NotificationInteractionType NotificationInteractionType { get; set; }

        /// <summary>
        /// The notification's own keys and values (a Dictionary&lt;string, object&gt;).
        /// </summary>
        public object Payload { get; set; }
    }
}
