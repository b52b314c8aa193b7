namespace Common.Core.Model
{
    /// <summary>
    /// A person as the server knows them: user id, login, display name and the server's name of
    /// their photo.
    /// </summary>
    public class Contact
    {
        public Contact()
        {
        }

        /// <summary>
        /// The key to look the contact up by: a user id, or a login when the lookup is by login.
        /// </summary>
        public Contact(string id)
        {
            UserId = id;
        }

        public string UserId { get; set; }

        public string Login { get; set; }

        public string Name { get; set; }

        public string PhotoName { get; set; }
    }
}
