using System;
using System.Collections.Generic;

namespace SmartTask.Model
{
    /// <summary>
    /// The full task (DESKTOP.TASK.GETINFO): the list row plus the details' lists.
    /// </summary>
    public class TaskDetails : TaskItem
    {
        /// <summary>
        /// The lists start empty, so an empty instance (a failed fetch) can be shown as it is.
        /// </summary>
        public TaskDetails()
        {
            Participants = new List<Participant>();
            Comments = new List<Comment>();
            History = new List<HistoryItem>();
            Attachments = new List<Attachment>();
        }

        /// <summary>
        /// Who created the task.
        /// </summary>
        public string AddedFio { get; set; }
        public DateTime DateAdd { get; set; }

        /// <summary>
        /// The full description text.
        /// </summary>
        public string Descript { get; set; }
        public DateTime DateRemind { get; set; }

        public List<Participant> Participants { get; set; }
        public List<Comment> Comments { get; set; }
        public List<HistoryItem> History { get; set; }
        public List<Attachment> Attachments { get; set; }
    }
}
