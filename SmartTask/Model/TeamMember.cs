namespace SmartTask.Model
{
    /// <summary>
    /// A member of the user's team (SMARTTASKS.GETTEAMMEMBERS) with the head flag and the task
    /// count (SMARTTASKS.GETTASKSCOUNT).
    /// </summary>
    public class TeamMember : Member
    {
        public bool IsHead { get; set; }
        public int Count { get; set; }
    }
}
