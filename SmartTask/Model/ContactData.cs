using Common.Core.Model;
using Newtonsoft.Json;
using SQLite;

namespace SmartTask.Model
{
    /// <summary>
    /// Local database row of a contact, keyed by its user id; the contact itself is kept as JSON.
    /// The table is named after the class.
    /// </summary>
    public class ContactData
    {
        public ContactData()
        {
        }

        public ContactData(Contact contact)
        {
            UserId = contact.UserId;
            SerializedContact = JsonConvert.SerializeObject(contact);
        }

        [PrimaryKey]
        public string UserId { get; set; }
        public string SerializedContact { get; set; }

        public Contact ToContact()
        {
            return JsonConvert.DeserializeObject<Contact>(SerializedContact);
        }
    }
}
