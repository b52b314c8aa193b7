using System;

namespace SmartTask.Model
{
    /// <summary>
    /// One change in the task history.
    /// </summary>
    public class HistoryItem
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public DateTime Date { get; set; }
        public string Message { get; set; }
    }
}
