using SQLite;

namespace SmartTask.Model
{
    /// <summary>
    /// Local database row: one user's folders under one filter, as JSON. The table is named after
    /// the class.
    /// </summary>
    public class UserFolders
    {
        /// <summary>
        /// Made of the user and filter, so each combination keeps its own row; the user id is
        /// upper-cased, since the rows are matched ignoring case.
        /// </summary>
        [PrimaryKey]
        public string Key
        {
            get { return string.Join("|", UserId?.ToUpperInvariant(), (int)Filter); }
            set { }
        }

        public string UserId { get; set; }
        public TaskFilter Filter { get; set; }
        public string SerializedFolders { get; set; }
    }
}
