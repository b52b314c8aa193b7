using System;

namespace SmartTask.Model
{
    /// <summary>
    /// A comment of the task discussion.
    /// </summary>
    public class Comment
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public DateTime Date { get; set; }
        public string Message { get; set; }
    }
}
