using Common.Core.Helpers;
using SmartTask.Helpers;
using SmartTask.Model;
using System.Collections.Generic;

namespace SmartTask.Repository
{
	/// <summary>
	/// User tasks controller.
	/// </summary>
	public class UserTasksController : IUserTasksController
	{
		/// <summary>
		/// Built once in the constructor; every method of this controller reads and writes through
		/// this one repository instance.
		/// </summary>
		readonly IUserTasksLocalDatabaseRepository _userTasksLocalDatabaseRepository;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:SmartTask.Repository.UserTasksController"/> class.
		/// </summary>
		public UserTasksController()
		{
			LogHelper.WriteToLog("UserTasksController", "Constructor");

			// The concrete repository is created here rather than passed in, so this controller
			// always works against the local database.
			_userTasksLocalDatabaseRepository = new UserTasksLocalDatabaseRepository();
		}

		/// <summary>
		/// Update the specified userId, folderId, filter and tasks.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="folderId">Folder identifier.</param>
		/// <param name="filter">Filter.</param>
		/// <param name="tasks">Tasks.</param>
		public void Update(string userId, string folderId, TaskFilter filter, IEnumerable<TaskItem> tasks)
		{
			LogHelper.WriteToLog("UserTasksController", "Update");

			// Update the user tasks.
			_userTasksLocalDatabaseRepository.UpdateTasks(userId, folderId, filter, tasks);
		}

		/// <summary>
		/// Updates the user tasks if a record exists in the database; Otherwise save the tasks in the database.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="folderId">Folder identifier.</param>
		/// <param name="filter">Filter.</param>
		/// <param name="tasks">Tasks.</param>
		public void UpdateOrSave(string userId, string folderId, TaskFilter filter, IEnumerable<TaskItem> tasks)
		{
			LogHelper.WriteToLog("UserTasksController", "UpdateOrSave");

			// If an entry for the user exists in the database then update entry; Otherwise save in the database.
			if (GetTasks(userId, folderId, filter) != null)
				_userTasksLocalDatabaseRepository.UpdateTasks(userId, folderId, filter, tasks);
			else
				_userTasksLocalDatabaseRepository.SaveTasks(userId, folderId, filter, tasks);
		}

		/// <summary>
		/// Save the specified userId, folderId, filter and tasks.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="folderId">Folder identifier.</param>
		/// <param name="filter">Filter.</param>
		/// <param name="tasks">Tasks.</param>
		public void Save(string userId, string folderId, TaskFilter filter, IEnumerable<TaskItem> tasks)
		{
			LogHelper.WriteToLog("UserTasksController", "Save");

			// Save the user tasks.
			_userTasksLocalDatabaseRepository.SaveTasks(userId, folderId, filter, tasks);
		}

		/// <summary>
		/// Get all the tasks.
		/// </summary>
		/// <returns>The tasks.</returns>
		/// <param name="userId">User identifier.</param>
		/// <param name="folderId">Folder identifier.</param>
		/// <param name="filter">Filter.</param>
		public IEnumerable<TaskItem> GetTasks(string userId, string folderId, TaskFilter filter)
		{
			LogHelper.WriteToLog("UserTasksController", "GetTasks");

			// A null or empty user id returns null without touching the database, so callers treat
			// it like "no stored tasks".
			if (!string.IsNullOrEmpty(userId))
				return _userTasksLocalDatabaseRepository.RetrieveTasks(userId, folderId, filter);

			// Null, not an empty list, is the "nothing stored" signal that UpdateOrSave relies on
			// to choose between update and save.
			return null;
		}
	}
}
