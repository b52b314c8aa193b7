using System;
using System.Collections.Generic;
using Common.Core.Interfaces;
using Newtonsoft.Json;
using SmartTask.Model;

namespace SmartTask.Repository
{
	/// <summary>
	/// User folders local database repository.
	/// </summary>
	public class UserFoldersLocalDatabaseRepository : LocalDatabaseRepositoryBase<UserFolders, string>, IUserFoldersLocalDatabaseRepository
	{
		/// <summary>
		/// Retrieves the user folders.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="filter">Filter.</param>
		public IEnumerable<Folder> RetrieveFolders(string userId, TaskFilter filter)
		{
			// Every stored row is loaded and scanned in memory; only the first row matching both
			// user and filter is used.
			var data = Retrieve();

			List<Folder> folders = null;

			// If folders exist in the database then deserialize and return them; Otherwise return null.
			if (data != null)
			{
				foreach (UserFolders userFolders in data)
				{
					// userId must be non-null, or Equals throws. The user id is matched ignoring
					// case and the filter by plain equality; rows with null SerializedFolders are
					// skipped.
					if (userId.Equals(userFolders.UserId, StringComparison.OrdinalIgnoreCase) && filter == userFolders.Filter && userFolders.SerializedFolders != null)
					{
						// A matching row holding a JSON array of three folders gives a list of
						// three.
						folders = JsonConvert.DeserializeObject<List<Folder>>(userFolders.SerializedFolders);
						break;
					}
				}
			}

			// Stays null when no row matches, so UpdateOrSave on the controller takes the save
			// path.
			return folders;
		}

		/// <summary>
		/// Saves the user folders.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="filter">Filter.</param>
		/// <param name="folders">Folders.</param>
		public void SaveFolders(string userId, TaskFilter filter, IEnumerable<Folder> folders)
		{
			// Serialize the folders into a JSON string and save into the database.
			SaveRecord(new UserFolders
			{
				UserId = userId,
				Filter = filter,
				SerializedFolders = JsonConvert.SerializeObject(folders)
			});
		}

		/// <summary>
		/// Updates the user folders.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="filter">Filter.</param>
		/// <param name="folders">Folders.</param>
		public void UpdateFolders(string userId, TaskFilter filter, IEnumerable<Folder> folders)
		{
			// Serialize the folders into a JSON string and update entry in the database.
			UpdateRecord(new UserFolders
			{
				UserId = userId,
				Filter = filter,
				SerializedFolders = JsonConvert.SerializeObject(folders)
			});
		}
	}
}
