using System.Collections.Generic;
using System.Linq;
using Common.Core.Interfaces;
using Common.Core.Model;
using SmartTask.Model;

namespace SmartTask.Repository
{
	/// <summary>
	/// Contact local database repository.
	/// </summary>
	public class ContactLocalDatabaseRepository : LocalDatabaseRepositoryBase<ContactData, string>, IContactLocalDatabaseRepository
	{
		/// <summary>
		/// Retrieves all contacts.
		/// </summary>
		public IList<Contact> RetrieveContacts()
		{
			// Converts every stored row to a Contact; gives an empty list, never null, when
			// nothing is stored.
			var data = Retrieve();

			var contacts = new List<Contact>();
			if (data != null)
				contacts.AddRange(data.Select(contactData => contactData.ToContact()));
			return contacts;
		}

		/// <summary>
		/// Saves contact.
		/// </summary>
		/// <param name="contact">Contact.</param>
		public void SaveContact(Contact contact)
		{
			// The contact is wrapped in a new ContactData row, so it is stored as that row type.
			SaveRecord(new ContactData(contact));
		}

		/// <summary>
		/// Updates contact.
		/// </summary>
		/// <param name="contact">Contact.</param>
		public void UpdateContact(Contact contact)
		{
			// Update goes by the ContactData built from the contact, so the contact's key must
			// match an existing row.
			UpdateRecord(new ContactData(contact));
		}

		/// <summary>
		/// Deletes a contact.
		/// </summary>
		/// <param name="contact">Contact.</param>
		public void DeleteContact(Contact contact)
		{
			DeleteRecord(new ContactData(contact));
		}

		/// <summary>
		/// Deletes all contacts.
		/// </summary>
		public void DeleteAllContacts()
		{
			DeleteAllRecords();
		}
	}
}
