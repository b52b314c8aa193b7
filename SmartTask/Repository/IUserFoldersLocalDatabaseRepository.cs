/*
 * Declares the local database repository for per-user folder lists, typed on UserFolders rows and
 * their string key.
 */
using Common.Core.Interfaces;
using Newtonsoft.Json;
using PCLStorage;
using SmartTask.Model;
using SmartTask.Interfaces;
using SQLite;
using System.Collections.Generic;

namespace SmartTask.Repository
{
    public interface IUserFoldersLocalDatabaseRepository : ILocalDatabaseRepository<UserFolders, string>
    {
        /// <summary>
        /// Filter names that share a value, such as Doers and My, are the same filter, so a
        /// UserFolders key for user ab and Observers is AB|2.
        /// </summary>
        IEnumerable<Folder> RetrieveFolders(string userId, TaskFilter filter);
        void SaveFolders(string userId, TaskFilter filter, IEnumerable<Folder> folders);
        void UpdateFolders(string userId, TaskFilter filter, IEnumerable<Folder> folders);
    }
}
