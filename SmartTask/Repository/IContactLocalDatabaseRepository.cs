/*
 * Declares the local database repository for contacts, typed on ContactData rows with string keys,
 * adding contact-level read, save, update and delete operations, including deleting all.
 */
using Common.Core.Interfaces;
using Common.Core.Model;
using SmartTask.Model;
using System.Collections.Generic;
using SmartTask.Interfaces;

namespace SmartTask.Repository
{
    public interface IContactLocalDatabaseRepository : ILocalDatabaseRepository<ContactData, string>
    {
        IList<Contact> RetrieveContacts();
        void SaveContact(Contact contact);
        void UpdateContact(Contact contact);
        void DeleteContact(Contact contact);
        void DeleteAllContacts();
    }
}
