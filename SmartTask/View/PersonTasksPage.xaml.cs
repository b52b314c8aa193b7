/*
 * Shows one person's task list for a folder: the current user's own root page, or a page opened
 * for a given user or folder. While the page is visible it listens through MessagingCenter for
 * folder clicks and refresh requests, reloads tasks through the view model, and sends messages for
 * folder reloads, task clicks, new tasks and folder counts. The _isRoot flag, fixed in the
 * constructor, picks between reloading tasks only and asking for folders to reload.
 * _needRefreshAllTasks holds a pending reload request until the next back tap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Common.Core;
using Common.Core.Helpers;
using Common.Core.Repository;
using Common.Core.Interfaces;
using Common.Core.Model;

using SmartTask.Helpers;
using SmartTask.ViewModel;
using SmartTask.Controls;
using SmartTask.Tools;

using Acr.UserDialogs;

namespace SmartTask.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PersonTasksPage : PersonTasksPageXaml
	{
		/// <summary>
		/// Task count from the last folder-clicked message, starting at 0. After a load,
		/// RefreshOnlyTasks compares it with the loaded count: if the folder reported 5 and 3 tasks
		/// loaded, an update with 3 is sent.
		/// </summary>
		int _activeFolderCount;
		/// <summary>
		/// True only when the page is built with neither a user id nor a folder.
		/// </summary>
		bool _isRoot;
		/// <summary>
		/// Set after a refresh message or a task change on a non-root page. It is sent as
		/// NEEDRELOAD on the next back tap and then cleared.
		/// </summary>
		bool _needRefreshAllTasks;

		public PersonTasksPage(string userId = null, FolderViewModel folder = null)
		{
			InitializeComponent();
			_isRoot = userId == null && folder == null;
			NavigationPage.SetHasNavigationBar(this, false);
			// Handles folder clicks from construction onward; OnAppearing later drops this handler
			// and registers its own in its place.
			MessagingCenter.Subscribe<ApplicationBase, FolderViewModel>(this, Messages.FolderClickedAction, async (page, newFolder) =>
			{
				_activeFolderCount = newFolder.Count;
				ViewModel.Folder = newFolder;
				await RefreshOnlyTasks();
			});
			// With no folder passed, falls back to the folder stored in the app settings.
			ViewModel.Folder = folder ?? new FolderViewModel(SmartTask.Helpers.Settings.CurrentFolder);
			if (userId != null)
				ViewModel.UserId = userId;
			// Neither refresh is awaited, so the constructor returns before the tasks load.
			if(_isRoot)
				RefreshOnlyTasks();
			else
				RefreshTasks();
		}
		
		public void Reset()
		{
			setPhoto();
			if (_isRoot)
				RefreshOnlyTasks();
			else
				RefreshTasks();
		}

		protected override void OnOrientationChanged(DeviceOrientation orientation)
		{
			// Hides the menu button only on the root page of a tablet in landscape on a platform
			// other than UWP.
			menuButton.IsVisible = !_isRoot ||
				Device.Idiom != TargetIdiom.Tablet ||
				orientation != DeviceOrientation.Landscape ||
				Device.RuntimePlatform == Device.UWP;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Unsubscribing first keeps repeated appearances, and the constructor's handler, from
			// stacking duplicate handlers.
			MessagingCenter.Unsubscribe<ApplicationBase, FolderViewModel>(this, Messages.FolderClickedAction);
			MessagingCenter.Subscribe<ApplicationBase, FolderViewModel>(this, Messages.FolderClickedAction, async (page, folder) =>
			{
				_activeFolderCount = folder.Count;
				ViewModel.Folder = folder;
				await RefreshOnlyTasks();
			});
			// The bool says whether to load without the loading overlay. The reload is then marked
			// as pending for the back tap.
			MessagingCenter.Subscribe<ApplicationBase, bool>(this, Messages.RefreshTasksAction, async (page, doAsync) =>
				{
					await RefreshOnlyTasks(doAsync);
					_needRefreshAllTasks = true;
				});
			setPhoto();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			MessagingCenter.Unsubscribe<ApplicationBase, FolderViewModel>(this, Messages.FolderClickedAction);
			MessagingCenter.Unsubscribe<ApplicationBase, bool>(this, Messages.RefreshTasksAction);
		}

		async void setPhoto()
		{
			// A page with no user id uses the logged-in user's id; if that is also empty, the
			// contact is looked up by login instead.
			var userId = ViewModel.UserId ?? Common.Core.Helpers.Settings.UserId;
			if (string.IsNullOrEmpty(userId))
			{
				updateUser(Common.Core.Helpers.Settings.UserLogin, true);
				return;
			}
			// Uses the local database first and fetches the contact remotely only when it is
			// missing.
			var contact = await LocalDatabase.Instance.GetContactAsync(userId);
			if (contact != null)
			{
				Title = contact.Name;
				// An empty photo name falls back to the default silhouette image.
				ViewModel.IconUrl = string.IsNullOrEmpty(contact.PhotoName)
					? "siluet.png"
					: await ContactHelper.GetPhotoPath(contact);
			}
			else
				updateUser(userId);
		}

		async void updateUser(string userId, bool byLogin = false)
		{
			var contacts = new List<Contact>();
			contacts.Add(new Contact(userId));
			// Asks for a single contact and uses only the first result; a null or empty result
			// leaves the title and icon unchanged.
			var photoContacts = await ContactsRepository.UpdateContacts(contacts, byLogin);
			if (photoContacts == null || photoContacts.Count == 0)
				return;
			var foundContact = photoContacts[0];
			Title = foundContact.Name;
			ViewModel.IconUrl = string.IsNullOrEmpty(foundContact.PhotoName)
					? "siluet.png"
					: await ContactHelper.GetPhotoPath(foundContact);
			// Caches the fetched contact only when no local contact exists for the logged-in
			// user's id.
			if (await LocalDatabase.Instance.GetContactAsync(Common.Core.Helpers.Settings.UserId) == null)
				await LocalDatabase.Instance.UpdateOrSaveContactAsync(foundContact);
		}

		async void onLeftBarButtonTapped(object sender, EventArgs e)
		{
			// With subordinates, back returns to the previous page and asks it to reload folders,
			// passing on and clearing the pending flag. Otherwise it toggles the side menu.
			if (SmartTask.Helpers.Settings.HasSubordinates)
			{
				await Navigation.PopAsync();
				var tempDict = new Dictionary<string, object>()
				{
					{"USERID", string.Empty},
					{"ISMY", ViewModel.IsMy},
					{"NEEDRELOAD", _needRefreshAllTasks},
				};
				MessagingCenter.Send(ApplicationBase.Current, Messages.ReloadFoldersAction, tempDict);
				_needRefreshAllTasks = false;
			}
			else
				MessagingCenter.Send(ApplicationBase.Current, Messages.ToggleSideMenuAction);
		}

		void onAnalyticsTapped(object sender, EventArgs e)
		{
			UserDialogs.Instance.Alert(SmartTask.Properties.Resources.UnderConstruction);
		}

		void OnAddTaskTapped(object sender, EventArgs e)
		{
			// The root page creates tasks for the logged-in user; other pages create them for the
			// viewed user.
			var newTaskPage = new AddTaskPage(_isRoot ? Common.Core.Helpers.Settings.UserId : ViewModel.UserId)
			{
				Padding = DefaultValues.DefaultThickness
			};
			newTaskPage.TaskCreated += async (s, args) =>
			{
				await RefreshTasks(true);
			};
			MessagingCenter.Send(ApplicationBase.Current, Messages.AddTaskClickedAction, newTaskPage);
		}

		void onMyTapped(object sender, EventArgs e)
		{
			onSwitchChanged(true);
		}

		void onIssuedTapped(object sender, EventArgs e)
		{
			onSwitchChanged(false);
		}

		async void onSwitchChanged(bool isMy)
		{
			ViewModel.IsMy = isMy;
			await RefreshTasks();
		}

		async void OnRefreshTasks(object sender, EventArgs e)
		{
			await RefreshTasks();
		}
		void RefreshFoldersAndTasks()
        {
			var tempDict = new Dictionary<string, object>()
			{
				{"USERID", _isRoot ? string.Empty : ViewModel.UserId},
				{"ISMY", ViewModel.IsMy},
				{"NEEDRELOAD", true},
			};
			MessagingCenter.Send(ApplicationBase.Current, Messages.ReloadFoldersAction, tempDict);
		}
		public async Task RefreshOnlyTasks(bool doAsync = false)
		{
			LogHelper.WriteToLog("LoadPerformers", "Request");
			// Passing true skips the loading overlay, as the refresh message can request.
			if (doAsync)
				await ViewModel.RefreshTasks();
			else
				await ViewModel.RefreshTasks().ExecuteWithLoading(SmartTask.Properties.Resources.Loading);
			// Announces the new count only when it differs from the folder's known count.
			if (ViewModel.Tasks.Count != _activeFolderCount)
				MessagingCenter.Send(ApplicationBase.Current, Messages.UpdateActiveFolderCountAction, ViewModel.Tasks.Count);
			LogHelper.WriteToLog("LoadPerformers", "Response");
		}
		async Task RefreshTasks(bool needRefreshAllTasks = false)
		{
			// Both branches request a folder reload, but only non-root pages record the pending
			// full reload.
			if (!_isRoot)
			{
				RefreshFoldersAndTasks();
				if (needRefreshAllTasks)
				{
					_needRefreshAllTasks = true;
				}
			}
			else
				RefreshFoldersAndTasks();
		}

		void OnTaskSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var task = e.SelectedItem as TaskViewModel;
			if (task == null)
				return;
			selectTask(task.Id);
			// Clearing the selection lets the same row be tapped again; the resulting null
			// selection returns early above.
			tasksListView.SelectedItem = null;
		}

		void selectTask(int id)
		{
			var tempDict = new Dictionary<string, object>()
			{
				{"ID", id},
				{"LIST", ViewModel.TasksList},
			};
			MessagingCenter.Send(ApplicationBase.Current, Messages.TaskClickedAction, tempDict);
		}

		async void OnDeleteTask(object sender, EventArgs e)
		{
			var menu = (Xamarin.Forms.MenuItem)sender;
			// The menu's CommandParameter holds the task id. On success the lists reload; on
			// failure a toast says deletion is not allowed.
			if(await ViewModel.DeleteTask((int)menu.CommandParameter).ExecuteWithLoading(SmartTask.Properties.Resources.TaskDeleting))
				await RefreshTasks(true);
			else
				UserDialogs.Instance.Toast(SmartTask.Properties.Resources.DeletingTaskIsNotAvailable);
		}

		async void OnCancelTask(object sender, EventArgs e)
		{
			var menu = (Xamarin.Forms.MenuItem)sender;
			LogHelper.WriteToLog("CancelTask", "Request");
			// On false a toast reports missing rights to change the task state; on true the lists
			// reload.
			var result = await ViewModel.CancelTask((int)menu.CommandParameter).ExecuteWithLoading(SmartTask.Properties.Resources.TaskCanceling);
			LogHelper.WriteToLog("CancelTask", "Response");
			if (result)
				await RefreshTasks(true);
			else
				UserDialogs.Instance.Toast(SmartTask.Properties.Resources.NoRightsChangeTaskState);
		}
	}
}
