using SQLite;

namespace SmartTask.Model
{
    /// <summary>
    /// Folders and tasks are stored separately per user for each filter value.
    /// </summary>
    public enum TaskFilter
    {
        All = 0,
        My,
        Issued,
        // The task list calls "my" and "issued" MyOnly and FromMe, the folder list Doers and Observers.
        MyOnly = My,
        FromMe = Issued,
        Doers = My,
        Observers = Issued
    }
}
