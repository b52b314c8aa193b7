namespace Common.Core.WebService
{
    /// <summary>
    /// The server's answer to a password change.
    /// </summary>
    public class ChangePasswordInfo
    {
        public bool Success { get; set; }
    }
}
