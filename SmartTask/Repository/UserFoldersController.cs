using Common.Core.Helpers;
using SmartTask.Helpers;
using SmartTask.Model;
using System.Collections.Generic;

namespace SmartTask.Repository
{
	/// <summary>
	/// User folders controller.
	/// </summary>
	public class UserFoldersController : IUserFoldersController
	{
		/// <summary>
		/// Built once in the constructor; all folder reads and writes go through this instance.
		/// </summary>
		readonly IUserFoldersLocalDatabaseRepository _userFoldersLocalDatabaseRepository;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:SmartTask.Repository.UserFoldersController"/> class.
		/// </summary>
		public UserFoldersController()
		{
			LogHelper.WriteToLog("UserFoldersController", "Constructor");

			_userFoldersLocalDatabaseRepository = new UserFoldersLocalDatabaseRepository();
		}

		/// <summary>
		/// Updates the user folders if a record exists in the database; Otherwise save the folders in the database.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="filter">Filter.</param>
		/// <param name="folders">Folders.</param>
		public void UpdateOrSave(string userId, TaskFilter filter, IEnumerable<Folder> folders)
		{
			LogHelper.WriteToLog("UserFoldersController", "UpdateOrSave");

			// If an entry for the user exists in the database then update entry; Otherwise save in the database.
			if (GetFolders(userId, filter) != null)
				_userFoldersLocalDatabaseRepository.UpdateFolders(userId, filter, folders);
			else
				_userFoldersLocalDatabaseRepository.SaveFolders(userId, filter, folders);
		}

		/// <summary>
		/// Get all the folders.
		/// </summary>
		/// <returns>The folders.</returns>
		/// <param name="userId">User identifier.</param>
		/// <param name="filter">Filter.</param>
		public IEnumerable<Folder> GetFolders(string userId, TaskFilter filter)
		{
			LogHelper.WriteToLog("UserFoldersController", "GetFolders");

			// A null or empty user id returns null, which UpdateOrSave reads as "no stored
			// folders" and so takes the save path.
			if (!string.IsNullOrEmpty(userId))
				return _userFoldersLocalDatabaseRepository.RetrieveFolders(userId, filter);

			// Null rather than an empty list means "no record", which decides update versus save
			// in UpdateOrSave.
			return null;
		}
	}
}
