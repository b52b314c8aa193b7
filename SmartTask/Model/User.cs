namespace SmartTask.Model
{
    /// <summary>
    /// A user found by GETUSERS. No field of it is read by the app.
    /// </summary>
    public class User
    {
    }
}
