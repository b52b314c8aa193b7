namespace SmartTask.Model
{
    /// <summary>
    /// A person the task lists are asked for; sent to the service as a one-entry USERID map.
    /// </summary>
    public class Member
    {
        public string UserId { get; set; }
    }
}
