/*
 * Declares the local database repository for per-user task lists, typed on UserTasks rows with
 * string keys; each task list is addressed by user, folder and filter.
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
    public interface IUserTasksLocalDatabaseRepository : ILocalDatabaseRepository<UserTasks, string>
    {
        IEnumerable<TaskItem> RetrieveTasks(string userId, string folderId, TaskFilter filter);
        void SaveTasks(string userId, string folderId, TaskFilter filter, IEnumerable<TaskItem> tasks);
        void UpdateTasks(string userId, string folderId, TaskFilter filter, IEnumerable<TaskItem> tasks);
    }
}
