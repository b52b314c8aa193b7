namespace Common.Core.Interfaces
{
    /// <summary>
    ///     Данные одного push-уведомления
    /// </summary>
    public class NotificationPayload
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public NotificationInteractionType NotificationInteractionType { get; set; }

        /// <summary>
        ///     Собственные ключи и значения уведомления (Dictionary&lt;string, object&gt;)
        /// </summary>
        public object Payload { get; set; }
    }
}
