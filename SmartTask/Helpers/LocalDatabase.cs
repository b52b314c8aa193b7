using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Core;
using Common.Core.Model;
using SmartTask.Model;
using SmartTask.Repository;

namespace SmartTask.Helpers
{
    /// <summary>
    /// The app's local cache of contacts, folders and tasks. It runs through the contact, folder and
    /// task controllers off the calling thread; a null result means nothing is cached.
    /// </summary>
    public class LocalDatabase
    {
        private static LocalDatabase _instance;
        private static string _storage;

        private readonly ContactController _contactController;
        private readonly UserFoldersController _userFoldersController;
        private readonly UserTasksController _userTasksController;

        /// <summary>
        /// Created on first use, so the platform's database service is asked for only then, and
        /// anew when the signed-in account's database file (ApplicationBase.DatabaseStorage) changes.
        /// </summary>
        public static LocalDatabase Instance
        {
            get
            {
                var storage = ApplicationBase.Current?.DatabaseStorage;
                if (_instance == null || storage != _storage)
                {
                    _instance = new LocalDatabase();
                    _storage = storage;
                }
                return _instance;
            }
        }

        private LocalDatabase()
        {
            _contactController = new ContactController();
            _userFoldersController = new UserFoldersController();
            _userTasksController = new UserTasksController();
        }

        /// <summary>
        /// The database file depends on the login and the server, so after an account change the
        /// next use opens the file of the new account.
        /// </summary>
        public static void Reconect()
        {
            _instance = null;
        }

        public Task<Contact> GetContactAsync(string userId)
        {
            return Task.Run(() => _contactController.GetContact(userId));
        }

        public Task<List<Contact>> GetContactsAsync()
        {
            return Task.Run(() => _contactController.GetContacts().ToList());
        }

        public Task UpdateOrSaveContactAsync(Contact contact)
        {
            return Task.Run(() => _contactController.UpdateOrSave(contact));
        }

        public Task<IEnumerable<Folder>> GetFoldersAsync(string userId, TaskFilter filter)
        {
            return Task.Run(() => _userFoldersController.GetFolders(userId, filter));
        }

        public Task UpdateOrSaveFoldersAsync(string userId, TaskFilter filter, List<Folder> folders)
        {
            return Task.Run(() => _userFoldersController.UpdateOrSave(userId, filter, folders));
        }

        public Task<List<TaskItem>> GetTasksAsync(string userId, string folderId, TaskFilter filter)
        {
            return Task.Run(() => _userTasksController.GetTasks(userId, folderId, filter)?.ToList());
        }

        public Task UpdateOrSaveTasksAsync(string userId, string folderId, TaskFilter filter, List<TaskItem> tasks)
        {
            return Task.Run(() => _userTasksController.UpdateOrSave(userId, folderId, filter, tasks));
        }
    }
}
