/*
 * Declares saving, updating and reading a user's task items, scoped by folder id and task filter.
 */
using System.Collections.Generic;
using Common.Core.Model;
using SmartTask.Model;
using SmartTask.Interfaces;

namespace SmartTask.Repository
{
    public interface IUserTasksController
    {
        /// <summary>
        /// Update and Save take the same arguments, so the caller chooses which one applies.
        /// </summary>
        void Update(string userId, string folderId, TaskFilter filter, IEnumerable<TaskItem> tasks);
        void Save(string userId, string folderId, TaskFilter filter, IEnumerable<TaskItem> tasks);
        IEnumerable<TaskItem> GetTasks(string userId, string folderId, TaskFilter filter);
    }
}
