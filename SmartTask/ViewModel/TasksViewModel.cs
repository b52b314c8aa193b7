/*
 * Loads the tasks of a folder into a bindable collection of TaskViewModel rows. LoadTasks reads
 * the local cache and then fetches from TaskRepository, writing the result back under the same
 * user, folder and filter. RefreshTasks replaces the collection and then updates the performers'
 * contacts so that each row can reload its photo. Folder has to be set before loading, because its
 * Code keys both the cache and the remote query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Core.Tools;
using System.Collections;
using SmartTask.Model;
using Common.Core.ViewModel;
using Common.Core.Helpers;
using Common.Core.Model;

using SmartTask.Helpers;
using SmartTask.Repository;
namespace SmartTask.ViewModel
{
	public class TasksViewModel:BaseViewModel
	{
		public TasksViewModel()
		{
			this.Tasks = new ObservableCollectionFast<TaskViewModel>();
			// Defaults to the user's own tasks, which selects MyOnly when a single member is
			// loaded.
			this.IsMy = true;
		}

		public ObservableCollectionFast<TaskViewModel> Tasks {
			get {
				return _tasks;
			}
			set {
				SetPropertyChanged (ref _tasks, value);
			}
		}

		public FolderViewModel Folder {
			get {
				return _folder;
			}
			set {
				SetPropertyChanged (ref _folder, value);
				this.FolderName = this.Folder.Name;
			}
		}

		public string FolderName {
			get {
				return _folderName;
			}
			set {
				SetPropertyChanged (ref _folderName, value);
			}
		}

		public string UserId {
			get {
				return _userId;
			}
			set {
				SetPropertyChanged (ref _userId, value);
			}
		}

		public bool IsMy {
			get {
				return _isMy;
			}
			set {
				SetPropertyChanged (ref _isMy, value);
			}
		}

		public List<TaskItem> TasksList{ get; set; }

		public virtual async Task RefreshTasks()
		{
			// A refresh that is already running makes this call return at once.
			if (IsBusy) return;
			using (new Busy(this)) {
				resetTasks (await LoadTasks ());
			}
			// Runs after the busy scope and is not awaited, so this method can complete before
			// contacts and photos are updated.
			refreshPhotos ();
		}

		protected async Task<IEnumerable<TaskViewModel>> LoadTasks(bool needReload = true)
		{
			List<Member> members;
			// With no UserId, the members come from settings, and the signed-in user is used when
			// that list is empty.
			if (UserId == null) {
				members = new List<Member> (SmartTask.Helpers.Settings.Members);
				if (members.Count == 0) {
					members.Add (new Member { UserId =  Common.Core.Helpers.Settings.UserId});
				}
			} else {
				members = new List<Member> ();
				members.Add (new Member{ UserId = UserId });
			}

			string currUserId;
			TaskFilter filter;
			// Several members, for example two, are stored under the signed-in user with
			// TaskFilter.All. A single member uses its own id, and IsMy picks MyOnly or FromMe.
			if (members.Count > 1) {
				currUserId = Common.Core.Helpers.Settings.UserId;
				filter = TaskFilter.All;
			} else {
				currUserId = members [0].UserId;
				filter = IsMy ? TaskFilter.MyOnly : TaskFilter.FromMe;
			}
		
			List<TaskItem> tasks = await LocalDatabase.Instance.GetTasksAsync (currUserId, Folder.Code, filter);
			IEnumerable<TaskViewModel> vms = new List<TaskViewModel>();
			// A missing cache entry forces a remote load even when needReload is false.
			if (tasks == null) {
				needReload = true;
			} else {
				vms = GetViewModels (tasks);
			}
			if (needReload) {

				// A null remote result becomes an empty list, which still overwrites the cache
				// entry.
				TasksList = await TaskRepository.GetTasks (members, Folder.Code, this.IsMy) ?? new List<TaskItem> ();
				await LocalDatabase.Instance.UpdateOrSaveTasksAsync (currUserId, Folder.Code, filter, TasksList);
				vms = GetViewModels (TasksList);
			}

			return vms;
		}

		private async void refreshPhotos()
		{
			List<string> userIds = new List<string> ();
			// Collects distinct, non-empty performer ids: performers 'a', 'a' and '' give the
			// single id 'a'.
			foreach (var task in TasksList) {
				var id = task.PerformerId;
				if (!string.IsNullOrEmpty (id) && !userIds.Contains (id)) {
					userIds.Add (id);
				}
			}
			var savedContacts = await LocalDatabase.Instance.GetContactsAsync ();
			// Each id takes its saved contact, or a new Contact holding just that id when none is
			// stored.
			var contacts = userIds.Select (id => savedContacts.FirstOrDefault (sc => sc.UserId == id) ?? new Contact (id)).ToList();
			if (contacts.Count == 0)
				return;
			var updatedContacts = await Common.Core.Repository.ContactsRepository.UpdateContacts(contacts, false, true);
			if (updatedContacts == null || updatedContacts.Count == 0)
				return;

			foreach (var contact in updatedContacts) {
				await LocalDatabase.Instance.UpdateOrSaveContactAsync (contact);
			}

			foreach (var t in Tasks) {
				t.RefreshPhoto ();
			}
		}

		private void resetTasks(IEnumerable<TaskViewModel> tasks)
		{
			if (tasks == null)
				return;
			var list = new List<TaskViewModel> (tasks);
			Tasks.Reset (list);
		}

		protected virtual IEnumerable<TaskViewModel> GetViewModels(IEnumerable<TaskItem> tasks)
		{
			var tsks = tasks ?? new List<TaskItem> ();
			// Each row blocks on a local lookup of its performer's contact; ToList makes these
			// lookups run once, here.
			return tsks.Select (task => new TaskViewModel (
				task, 
				Common.Core.Helpers.AsyncHelpers.RunSync(() => LocalDatabase.Instance.GetContactAsync (task.PerformerId)))
			).ToList();
		}

		public async Task<bool> DeleteTask(int taskId)
		{
			return Convert.ToBoolean (await TaskRepository.DeleteTask (taskId));
		}

		public async Task<bool> CancelTask(int taskId)
		{
			// Cancelling completes the task with the '-' marker, which TaskViewModel treats as
			// canceled.
			return Convert.ToBoolean (await TaskRepository.CompleteTask (taskId, "-", ""));
		}

		private ObservableCollectionFast<TaskViewModel> _tasks;
		private FolderViewModel _folder;
		private string _folderName;
		private string _userId;
		private bool _isMy;
	}
}
