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
        Issued
    }
}
