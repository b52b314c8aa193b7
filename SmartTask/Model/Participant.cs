namespace SmartTask.Model
{
    /// <summary>
    /// A co-performer of a task. UserId is empty for a participant typed in as free text; the
    /// list is also sent as PARTICIPANTS when a task is added or changed.
    /// </summary>
    public class Participant
    {
        public string UserId { get; set; }
        public string UserFio { get; set; }
    }
}
