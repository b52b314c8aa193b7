using System;

namespace SmartTask.Model
{
    /// <summary>
    /// A task as a row of the task list (SMARTTASKS.GETTASKS); also cached as JSON in UserTasks.
    /// </summary>
    public class TaskItem
    {
        public int Id { get; set; }
        public string Arso { get; set; }
        public string KeyValue { get; set; }
        public string KidCopy { get; set; }

        /// <summary>
        /// The short description shown as the row title.
        /// </summary>
        public string Name { get; set; }
        public string Performer { get; set; }
        public string PerformerId { get; set; }
        public string Declarer { get; set; }
        public string DeclarerId { get; set; }

        /// <summary>
        /// "+" done, "-" cancelled, anything else open.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// DateTime.MinValue means no date.
        /// </summary>
        public DateTime DatePlan { get; set; }
        public DateTime DateFact { get; set; }

        /// <summary>
        /// Any positive value marks the task important.
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// 1 means the task has an attachment.
        /// </summary>
        public int HasOrig { get; set; }
    }
}
