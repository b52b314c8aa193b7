/*
 * Extends the shared message names with this app's own string keys, one constant per menu, folder,
 * task, person, account and service event. Each value is the same text as its identifier.
 */
namespace SmartTask.Tools
{
	public class Messages : Common.Core.Tools.Messages
	{
		/// <summary>
		/// A sender and a receiver match only on the exact string, so a value must not be changed
		/// on one side alone.
		/// </summary>
		public const string OpenSettingsAction = "OpenSettingsAction";
		public const string ToggleSideMenuAction = "ToggleSideMenuAction";
		public const string MenuEnableChangedAction = "MenuEnableChangedAction";
		public const string FolderClickedAction = "FolderClickedAction";
		public const string ReloadFoldersAction = "ReloadFoldersAction";
		public const string UpdateActiveFolderCountAction = "UpdateActiveFolderCountAction";
		public const string TaskClickedAction = "TaskClickedAction";
		public const string PersonClickedAction = "PersonClickedAction";
		public const string RefreshTasksAction = "RefreshTasksAction";
		public const string AddTaskClickedAction = "AddTaskClickedAction";
		public const string PerformerSelectedAction = "PerformerSelectedAction";
		public const string ParticipantsSelectedAction = "ParticipantsSelectedAction";
		public const string TaskUpdatedAction = "TaskUpdatedAction";
		public const string TaskCreatedAction = "TaskCreatedAction";
		public const string ChangePasswordClickedAction = "ChangePasswordClickedAction";
		public const string AddAccountClickedAction = "AddAccountClickedAction";
		public const string AccountChangedAction = "AccountChangedAction";
		public const string AddLoginForServiceAction = "AddLoginForServiceAction";
		public const string ServicesChangedAction = "ServicesChangedAction";
	}
}
