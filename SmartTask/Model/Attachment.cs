using System;

namespace SmartTask.Model
{
    /// <summary>
    /// A file attached to a task; Ndor is its number within the task.
    /// </summary>
    public class Attachment
    {
        public long Id { get; set; }
        public int Ndor { get; set; }
        public string FileName { get; set; }

        /// <summary>
        /// The server file name the attachment is downloaded by.
        /// </summary>
        public string TempName { get; set; }
        public string User { get; set; }
        public DateTime DateAdd { get; set; }
        public bool IsMy { get; set; }

        /// <summary>
        /// The extension without a dot; it picks the icon.
        /// </summary>
        public string FileExt { get; set; }
        public bool IsSign { get; set; }
    }
}
