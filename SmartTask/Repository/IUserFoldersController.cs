/*
 * Declares storing and reading a user's folders under one task filter, with a single method
 * covering both update and save.
 */
using System.Collections.Generic;
using Common.Core.Model;
using SmartTask.Model;
using SmartTask.Interfaces;

namespace SmartTask.Repository
{
    public interface IUserFoldersController
    {
        void UpdateOrSave(string userId, TaskFilter filter, IEnumerable<Folder> folders);
        IEnumerable<Folder> GetFolders(string userId, TaskFilter filter);
    }
}
