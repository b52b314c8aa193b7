/*
 * Declares contact operations for callers: update, single or batch save, removal, and reading all
 * contacts or one by user id.
 */
using Common.Core.Model;
using SmartTask.Interfaces;
using System.Collections.Generic;

namespace SmartTask.Repository
{
    public interface IContactController
    {
        void Update(Contact contact);
        void Save(IEnumerable<Contact> contacts);
        void Save(Contact contact);
        void Remove(Contact contact);
        IList<Contact> GetContacts();
        Contact GetContact(string userId);
    }

}
