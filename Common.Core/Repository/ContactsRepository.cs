using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Core.Model;

namespace Common.Core.Repository
{
    public static class ContactsRepository
    {
        /// <summary>
        /// Asks the server for the current data of the contacts, keyed by their UserId (a login
        /// when byLogin is set). With onlyChanged, only contacts whose data differ from what was
        /// passed in come back, so an empty list means nothing changed. Null when the server
        /// cannot be asked.
        /// </summary>
        public static async Task<List<Contact>> UpdateContacts(List<Contact> contacts, bool byLogin, bool onlyChanged = false)
        {
            var keys = contacts.Select(c => c.UserId).ToList();
            var found = byLogin
                ? await WebServiceHelper.Execute<List<Contact>>("GETCONTACTS", new { LOGINS = keys })
                : await WebServiceHelper.Execute<List<Contact>>("GETCONTACTS", new { USERIDS = keys });

            if (found == null || !onlyChanged)
                return found;

            return found.Where(f => !contacts.Any(c => c.UserId == f.UserId && c.Name == f.Name && c.PhotoName == f.PhotoName)).ToList();
        }
    }
}
