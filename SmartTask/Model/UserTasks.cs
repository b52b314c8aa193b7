using SQLite;

namespace SmartTask.Model
{
    /// <summary>
    /// Local database row: one user's tasks of one folder under one filter, as JSON. The table is
    /// named after the class.
    /// </summary>
    public class UserTasks
    {
        /// <summary>
        /// Made of the user, folder and filter, so each combination keeps its own row; the user
        /// and folder ids are upper-cased, since the rows are matched ignoring case.
        /// </summary>
        [PrimaryKey]
        public string Key
        {
            get { return string.Join("|", UserId?.ToUpperInvariant(), FolderId?.ToUpperInvariant(), (int)Filter); }
            set { }
        }

        public string UserId { get; set; }
        public string FolderId { get; set; }
        public TaskFilter Filter { get; set; }
        public string SerializedTasks { get; set; }
    }
}
