using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Core.Helpers;
using Common.Core.Model;
using SmartTask.Helpers;

namespace SmartTask.Repository
{
	/// <summary>
	/// Contact controller.
	/// </summary>
	public class ContactController : IContactController
	{
		/// <summary>
		/// Created in the constructor and shared by every method, so all contact reads and writes
		/// hit the same local database.
		/// </summary>
		readonly IContactLocalDatabaseRepository _contactLocalDatabaseRepository;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:SmartTask.Repository.ContactController"/> class.
		/// </summary>
		public ContactController()
		{
			_contactLocalDatabaseRepository = new ContactLocalDatabaseRepository();
			LogHelper.WriteToLog("ContactController", "Constructor");
		}

		/// <summary>
		/// Update the specified contact.
		/// </summary>
		/// <param name="contact">Contact.</param>
		public void Update(Contact contact)
		{
			LogHelper.WriteToLog("ContactController", "Update");

			// Update the contact's profile photo.
			RefreshPhoto(contact);

			// Update the contact.
			_contactLocalDatabaseRepository.UpdateContact(contact);
		}

		/// <summary>
		/// Updates the specified contact if a contact record exists in the database; Otherwise save the contact in the database.
		/// </summary>
		/// <param name="contact">Contact.</param>
		public async Task UpdateOrSave(Contact contact)
		{
			LogHelper.WriteToLog("ContactController", "UpdateOrSave");

			// Update the contact's profile photo.
			await RefreshPhoto(contact);

			// If an entry for the user exists in the database then update entry; Otherwise save in the database.
			if (GetContact(contact.UserId) != null)
			{
				// The photo download is awaited before this, so the record is written only after
				// the download attempt finishes.
				_contactLocalDatabaseRepository.UpdateContact(contact);
			}
			else
			{
				_contactLocalDatabaseRepository.SaveContact(contact);
			}
		}

		/// <summary>
		/// Save the specified contacts.
		/// </summary>
		/// <param name="contacts">Contacts.</param>
		public void Save(IEnumerable<Contact> contacts)
		{
			LogHelper.WriteToLog("ContactController", "Save Contacts");

			// Save each contact.
			foreach (Contact contact in contacts)
				Save(contact);
		}

		/// <summary>
		/// Save the specified contact.
		/// </summary>
		/// <param name="contact">Contact.</param>
		public void Save(Contact contact)
		{
			LogHelper.WriteToLog("ContactController", "Save Contact");

			// Get the contact's profile photo.
			RefreshPhoto(contact);

			// Save the contact.
			_contactLocalDatabaseRepository.SaveContact(contact);
		}

		/// <summary>
		/// Remove the specified contact.
		/// </summary>
		/// <param name="contact">Contact.</param>
		public void Remove(Contact contact)
		{
			LogHelper.WriteToLog("ContactController", "Remove");

			// The record is built from the contact, so the match on delete depends on the
			// contact's key fields, not on object identity.
			_contactLocalDatabaseRepository.DeleteContact(contact);
		}

		/// <summary>
		/// Removes all contacts.
		/// </summary>
		public void RemoveAll()
		{
			LogHelper.WriteToLog("ContactController", "RemoveAll");

			_contactLocalDatabaseRepository.DeleteAllContacts();
		}

		/// <summary>
		/// Get all the contacts.
		/// </summary>
		/// <returns>The contacts.</returns>
		public IList<Contact> GetContacts()
		{
			LogHelper.WriteToLog("ContactController", "GetContacts");

			return _contactLocalDatabaseRepository.RetrieveContacts();
		}

		/// <summary>
		/// Get a single contact by UserId.
		/// </summary>
		/// <returns>The contact.</returns>
		/// <param name="userId">User identifier.</param>
		public Contact GetContact(string userId)
		{
			LogHelper.WriteToLog("ContactController", "GetContact");

			// A null or empty id returns null without loading the contact list, so UpdateOrSave
			// saves a new record in that case.
			if (!string.IsNullOrEmpty(userId))
				return GetContacts().FirstOrDefault(m => m.UserId == userId);

			return null;
		}

		/// <summary>
		/// Gets all contacts' profile photos.
		/// </summary>
		/// <param name="contacts">Contacts.</param>
		public void RefreshPhotos(IEnumerable<Contact> contacts)
		{
			LogHelper.WriteToLog("ContactController", "RefreshPhotos");

			// Download all contacts' profile photos.
			foreach (Contact contact in contacts)
				RefreshPhoto(contact);
		}

		/// <summary>
		/// Gets the contact's profile photo.
		/// </summary>
		/// <param name="contact">Contact.</param>
		public async Task<bool> RefreshPhoto(Contact contact)
		{
			// Returns true when there is no photo to fetch; otherwise true only if the downloader
			// returned a non-null result.
			LogHelper.WriteToLog("ContactController", "RefreshPhoto");

			// If contact does not have an associated photo the return true.
			if (string.IsNullOrEmpty(contact.PhotoName))
				return true;

			// Get the contact's profile photo file path.
			string photoFilePath = await ContactHelper.GetPhotosFolder();

			// Download the contact's profile photo.
			return await FileDownloader.DownloadFile(photoFilePath, contact.PhotoName, contact.PhotoName.GetContentFileUrl()) != null;
		}
	}
}
