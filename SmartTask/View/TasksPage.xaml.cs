/*
 * Code-behind for a page that lists the tasks or persons of the current folder and is driven
 * largely by MessagingCenter messages. A folder click message stores that folder's count, sets it
 * on the view model and reloads; a refresh message reloads counts and then tasks, with or without
 * a loading dialog. After each reload, a mismatch between the loaded task count and the stored
 * folder count is sent back as an update message. Adding, deleting and cancelling tasks do not
 * reload here directly but send a reload-folders message. Subscriptions are renewed when the page
 * appears and dropped when it disappears.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.Core;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using SmartTask.Helpers;
using SmartTask.Tools;
using Xamarin.Forms;
using Settings = SmartTask.Helpers.Settings;

namespace SmartTask.View
{
	public partial class TasksPage : TasksPageXaml
	{
		/// <summary>
		/// Count of the folder from the last folder click, compared with the loaded task count in
		/// RefreshTasks; it stays 0 until a folder is clicked.
		/// </summary>
		int _activeFolderCount;

		public TasksPage()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);

			// Subscribing here lets folder clicks reach the page before it first appears.
			MessagingCenter.Subscribe<ApplicationBase, ViewModel.FolderViewModel>(this, Messages.FolderClickedAction, async (ApplicationBase page, ViewModel.FolderViewModel folder) =>
			{
				_activeFolderCount = folder.Count;
				ViewModel.Folder = folder;
				await RefreshTasks();
			});
			init();
		}

		protected override void OnOrientationChanged(DeviceOrientation orientation)
		{
			// Hides the menu button only on desktop in landscape, and never on UWP.
			menuButton.IsVisible = Device.Idiom != TargetIdiom.Desktop || orientation != DeviceOrientation.Landscape || Device.RuntimePlatform == Device.UWP;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Dropping any earlier subscription first keeps a single handler, so one click does
			// not trigger two reloads.
			MessagingCenter.Unsubscribe<ApplicationBase, ViewModel.FolderViewModel>(this, Messages.FolderClickedAction);
			MessagingCenter.Subscribe<ApplicationBase, ViewModel.FolderViewModel>(this, Messages.FolderClickedAction, async (ApplicationBase page, ViewModel.FolderViewModel folder) =>
			{
				_activeFolderCount = folder.Count;
				ViewModel.Folder = folder;
				await RefreshTasks();
			});

			MessagingCenter.Subscribe<ApplicationBase, bool>(this, Messages.RefreshTasksAction, async (ApplicationBase page, bool doAsync) =>
			{
				await RefreshTasks(doAsync);
			});
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Without these unsubscribes a hidden page would keep reloading on every message.
			MessagingCenter.Unsubscribe<ApplicationBase, ViewModel.FolderViewModel>(this, Messages.FolderClickedAction);
			MessagingCenter.Unsubscribe<ApplicationBase, bool>(this, Messages.RefreshTasksAction);
		}

		public void Reset()
		{
			init();
		}

		async void init()
		{
			ViewModel.FillCachedPersons();
			// Starts from the folder saved in Settings with an empty second argument; cached
			// persons are filled first and refreshed after the tasks.
			ViewModel.Folder = new ViewModel.FolderViewModel(Settings.CurrentFolder, "");
			await Task.Delay(1500);
			// Passing true skips the loading dialog for this first load.
			await RefreshTasks(true);
			ViewModel.RefreshPersons();
		}

		void onMenuTapped(object sender, EventArgs e)
		{
			MessagingCenter.Send(ApplicationBase.Current, Messages.ToggleSideMenuAction);
		}
		void onAnalyticsTapped(object sender, System.EventArgs e)
		{
			UserDialogs.Instance.Alert(Properties.Resources.UnderConstruction);
		}

		void OnAddTaskTapped(object sender, System.EventArgs e)
		{
			var page = new AddTaskPage()
			{
				Padding = DefaultValues.DefaultThickness
			};
			page.TaskCreated += (s, args) =>
			{
				RefreshFoldersAndTasks();
			};
			MessagingCenter.Send(ApplicationBase.Current, Messages.AddTaskClickedAction, page);
		}

		void onPersonsTapped(object sender, System.EventArgs e)
		{
			onSwitchChanged(true);
		}

		void onTasksTapped(object sender, System.EventArgs e)
		{
			onSwitchChanged(false);
		}

		void onSwitchChanged(bool isPersons)
		{
			ViewModel.IsPersons = isPersons;

			personsButton.Highlight = isPersons;
			tasksButton.Highlight = !isPersons;
		}

		void OnRefreshTasks(object sender, EventArgs e)
		{
			RefreshFoldersAndTasks();
		}

		void RefreshFoldersAndTasks()
		{
			MessagingCenter.Send(ApplicationBase.Current, Messages.ReloadFoldersAction);
		}

		/// <summary>
		/// Counts are always refreshed before tasks. For example, a folder clicked with count 5
		/// that loads 3 tasks sends 3 as the update.
		/// </summary>
		public async Task RefreshTasks(bool doAsync = false)
		{
			LogHelper.WriteToLog("RefreshTasks", "Start", "");
			if (doAsync)
			{
				await ViewModel.RefreshCounts();
				await ViewModel.RefreshTasks();
			}
			else
			{
				var loading = UserDialogs.Instance.Loading(Properties.Resources.Loading);

				await ViewModel.RefreshCounts();
				await ViewModel.RefreshTasks();

				loading.Hide();
			}

			LogHelper.WriteToLog("RefreshTasks", "Finish", "");

			if (ViewModel.Tasks.Count != _activeFolderCount)
			{
				MessagingCenter.Send(ApplicationBase.Current, Messages.UpdateActiveFolderCountAction, ViewModel.Tasks.Count);
			}
		}

		void OnTaskSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var item = e.SelectedItem as ViewModel.TaskViewModel;
			if (item == null) return;

			selectTask(item.Id);
			// Clearing the selection lets the same row be tapped again; the resulting null
			// selection is ignored by the guard above.
			tasksListView.SelectedItem = null;
		}

		void selectTask(int id)
		{
			// The receiver gets the task id under "ID" and the current task list under "LIST".
			var param = new Dictionary<string, object>
			{
				{ "ID", id },
				{ "LIST", ViewModel.TasksList }
			};

			MessagingCenter.Send(ApplicationBase.Current, Messages.TaskClickedAction, param);
		}

		async void OnDeleteTask(object sender, EventArgs e)
		{
			var menu = (MenuItem)sender;
			// The menu item's CommandParameter holds the task id; a false result means the
			// deletion was refused and only a toast is shown.
			var result = await ViewModel.DeleteTask((int)menu.CommandParameter).ExecuteWithLoading(Properties.Resources.TaskDeleting);

			if (result)
			{
				RefreshFoldersAndTasks();
			}
			else
			{
				UserDialogs.Instance.Toast(Properties.Resources.DeletingTaskIsNotAvailable);
			}
		}

		async void OnCancelTask(object sender, EventArgs e)
		{
			var menu = (MenuItem)sender;
			LogHelper.WriteToLog("CancelTask", "Request", "");
			var result = await ViewModel.CancelTask((int)menu.CommandParameter).ExecuteWithLoading(Properties.Resources.TaskCanceling);
			LogHelper.WriteToLog("CancelTask", "Response", "");
			if (result)
			{
				RefreshFoldersAndTasks();
			}
			else
			{
				UserDialogs.Instance.Toast(Properties.Resources.NoRightsChangeTaskState);
			}
		}

		void OnRefreshPersons(object sender, EventArgs e)
		{
			// Stops the pull-to-refresh spinner without reloading persons.
			personsListView.IsRefreshing = false;
		}

		void OnPersonSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var item = e.SelectedItem as ViewModel.PersonViewModel;
			if (item == null) return;

			// Called by hand so the message subscriptions are dropped before navigating away;
			// OnAppearing restores them on return.
			OnDisappearing();
			var content = new PersonTasksPage(item.UserId, ViewModel.Folder)
			{
				Padding = DefaultValues.DefaultThickness
			};
			Navigation.PushAsync(content);

			personsListView.SelectedItem = null;
		}
	}
}
