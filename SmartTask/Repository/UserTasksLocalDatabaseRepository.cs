using System;
using System.Collections.Generic;
using Common.Core.Interfaces;
using Newtonsoft.Json;
using SmartTask.Model;

namespace SmartTask.Repository
{
	/// <summary>
	/// User tasks local database repository.
	/// </summary>
	public class UserTasksLocalDatabaseRepository : LocalDatabaseRepositoryBase<UserTasks, string>, IUserTasksLocalDatabaseRepository
	{
		/// <summary>
		/// Retrieves the user tasks.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="folderId">Folder identifier.</param>
		/// <param name="filter">Filter.</param>
		public IEnumerable<TaskItem> RetrieveTasks(string userId, string folderId, TaskFilter filter)
		{
			// Every stored row is loaded and scanned in memory; only the first row matching user,
			// folder and filter is used.
			var data = Retrieve();

			List<TaskItem> tasks = null;

			// If tasks exist in the database then deserialize and return them; Otherwise return null.
			if (data != null)
			{
				foreach (UserTasks userTask in data)
				{
						// userId and folderId must be non-null, or Equals throws. Matching ignores
						// case, so "ABC" and "abc" find the same row. The filter is matched by
						// plain equality.
						if (userId.Equals(userTask.UserId, StringComparison.OrdinalIgnoreCase) && folderId.Equals(userTask.FolderId, StringComparison.OrdinalIgnoreCase) && filter == userTask.Filter && userTask.SerializedTasks != null)
						{
							// A row with null SerializedTasks is skipped and scanning goes on; a
							// matching row with a JSON array of two items gives a list of two
							// tasks.
							tasks = JsonConvert.DeserializeObject<List<TaskItem>>(userTask.SerializedTasks);
							break;
						}
				}
			}

			// Stays null when no row matches, which callers take to mean no record exists.
			return tasks;
		}

		/// <summary>
		/// Saves the user tasks.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="folderId">Folder identifier.</param>
		/// <param name="filter">Filter.</param>
		/// <param name="tasks">Tasks.</param>
		public void SaveTasks(string userId, string folderId, TaskFilter filter, IEnumerable<TaskItem> tasks)
		{
			// Serialize the tasks into a JSON string and save into the database.
			SaveRecord(new UserTasks
			{
				UserId = userId,
				FolderId = folderId,
				Filter = filter,
				SerializedTasks = JsonConvert.SerializeObject(tasks)
			});
		}

		/// <summary>
		/// Updates the user tasks.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="folderId">Folder identifier.</param>
		/// <param name="filter">Filter.</param>
		/// <param name="tasks">Tasks.</param>
		public void UpdateTasks(string userId, string folderId, TaskFilter filter, IEnumerable<TaskItem> tasks)
		{
			// Serialize the tasks into a JSON string and update entry in the database.
			UpdateRecord(new UserTasks
			{
				UserId = userId,
				FolderId = folderId,
				Filter = filter,
				SerializedTasks = JsonConvert.SerializeObject(tasks)
			});
		}
	}
}
