/*
 * Drives the app's side menu: it loads the folder list through the view model, keeps one folder
 * highlighted and saved as the current folder, and tells the rest of the app about folder, service
 * and account changes through MessagingCenter. The constructor starts an unawaited reload that
 * restores the saved folder after a short delay. While the page is visible it listens for folder
 * reload and count messages, and it stops listening when the page disappears. It also switches
 * between services, checks for updates, saves and clears the log, and logs the user out.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using SmartTask.Helpers;
using Common.Core;
using Common.Core.Helpers;
using Common.Core.WebService;
using Plugin.FilePicker;
using PCLStorage;
using System.Threading.Tasks;
using SmartTask.Model;
using SmartTask.ViewModel;
using System.Linq;
using Plugin.FilePicker.Abstractions;
using Acr.UserDialogs;
using SmartTask.Interfaces;
using SmartTask.Tools;
using System.Collections.ObjectModel;
using Common.Core.ViewModel;
using Settings = SmartTask.Helpers.Settings;

namespace SmartTask.View
{
	public partial class SideMenuPage : SideMenuPageXaml
	{
		public event EventHandler<PerformerSelectEventArgs> FolderChanged;

		/// <summary>
		/// The highlighted folder. Only selectFolder sets it, and after an empty load it holds a
		/// placeholder with an empty code instead of null.
		/// </summary>
		FolderViewModel _currentFolder;

		public SideMenuPage ()
		{
			InitializeComponent ();
			init ();

            ViewModel.IsLoggingEnabled = true;
        }

		protected override void OnLoaded ()
		{
			base.OnLoaded ();
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			// Handlers are added on every appearance and removed in OnDisappearing, so they do not
			// pile up. The two ReloadFoldersAction subscriptions differ by argument type: without
			// arguments the reload is a full one and shows the loading overlay.
			MessagingCenter.Subscribe (this, Messages.ReloadFoldersAction, (ApplicationBase page) =>
				{
				    resetFolders();
				});

			MessagingCenter.Subscribe (this, Messages.ReloadFoldersAction, (ApplicationBase page, Dictionary<string, object> folderArgs) =>
			{
			    // The dictionary must hold NEEDRELOAD and ISMY as bools and USERID as a string, or
			    // the casts throw. Because isInit is false, _currentFolder must already be set.
			    resetFolders(false, (bool)folderArgs["NEEDRELOAD"],
                    (bool)folderArgs["ISMY"], (string)folderArgs["USERID"]);
            });

            MessagingCenter.Subscribe(this, Messages.UpdateActiveFolderCountAction, (ApplicationBase appBase, int count) =>
				{
					// A count is applied only to the highlighted folder, so counts that arrive
					// before the first selection are dropped.
					if(_currentFolder != null)
						_currentFolder.Count = count;
				});

			MessagingCenter.Subscribe (this, Messages.UserLogout, (ApplicationBase appBase) =>
				{
				});

		    // The automatic check runs at most once per calendar day, when the stored date is
		    // earlier than today. For example, a check at 23:50 and another opening at 00:10
		    // triggers it again. The timestamp is saved without waiting for the check to finish.
		    if (UpdateHelper.CanUpdate() && Settings.LastUpdate.Date.CompareTo(DateTime.Now.Date) < 0)
		    {
                CheckForUpdates(true);
                Settings.LastUpdate = DateTime.Now;
		    }
        }

        protected override void OnDisappearing ()
        {
            base.OnDisappearing ();

			MessagingCenter.Unsubscribe<ApplicationBase> (this, Messages.ReloadFoldersAction);
			MessagingCenter.Unsubscribe<ApplicationBase,Dictionary<string,object>> (this, Messages.ReloadFoldersAction);
			MessagingCenter.Unsubscribe<ApplicationBase, int> (this, Messages.UpdateActiveFolderCountAction);
			MessagingCenter.Unsubscribe<ApplicationBase> (this, Messages.UserLogout);
		}

	    void onCommonTapped(object sender, EventArgs e)
	    {
	        ViewModel.IsCommon = !ViewModel.IsCommon;
	    }

        public void Reset()
        {
			// init is async void, so RefreshServices runs before the delayed folder reload
			// completes.
			init ();
			ViewModel.RefreshServices();
        }

		async void init()
		{
			ViewModel.UpdateAuthenticatedContact ();

			// The constructor returns before this pause and the folder load that follows it.
			await Task.Delay (2000);

			resetFolders(true);
		}

        async void resetFolders(bool isInit = false, bool needReload = true, bool isMy = true, string userId = null)
	    {
	        LogHelper.WriteToLog("LoadFolders", "Request", "");
	        // The loading overlay appears only for a non-initial reload that asks the server for
	        // fresh data.
	        if (isInit || !needReload)
	        {
	            await ViewModel.ReloadFolders(isMy, userId, needReload);
	        }
	        else
	        {
                await ViewModel.ReloadFolders(isMy, userId, needReload).ExecuteWithLoading(Properties.Resources.Loading);
            }
	        LogHelper.WriteToLog("LoadFolders", "Response", "");

            // The folders are read back from the list view's ItemsSource. Any other collection
            // type counts as empty, which selects the placeholder folder.
            Collection<FolderViewModel> foldersList = foldersListView.ItemsSource as Collection<FolderViewModel>;

            if (foldersList == null || foldersList.Count== 0)
            {
                selectFolder(null);
                return;
            }

            // On init the folder saved in Settings is restored; otherwise the highlighted folder
            // is kept by its code.
            int folderIndex = 0;

	        if (!isInit)
	        {
                folderIndex = getFolderIndex(foldersList, _currentFolder.Code);
            }
	        else
	        {
	            folderIndex = getFolderIndex(foldersList, Settings.CurrentFolder.Code);
	        }

            // Tasks reload only when this is not the initial load and needReload is true, so
            // startup sends no FolderClickedAction.
            selectFolder(foldersList[folderIndex], (!isInit) & needReload);
        }

        /// <summary>
        /// Returns the first index whose code matches, or 0 when none does. For codes [a, b, c],
        /// "c" gives 2 and "x" gives 0.
        /// </summary>
        int getFolderIndex(Collection<FolderViewModel> folders, string folderCode)
        {
            int index = 0;
            for (int i = 0; i < folders.Count; i++)
            {
                if (folders[i].Code == folderCode)
                {
                    index = i;
                    break;
                }
            }

            return index;
	    }

		void OnMenuItemSelected (object sender, SelectedItemChangedEventArgs e)
		{
            // A null selection comes from the list selection being cleared, and the current folder
            // keeps its highlight.
            if (e.SelectedItem == null)
            {
                if(_currentFolder != null)
                    _currentFolder.SetStyle(true);
		        return;
            }

		    if (_currentFolder != null)
		        _currentFolder.SetStyle(false);

		    selectFolder(e.SelectedItem as FolderViewModel);
		}

	    /// <summary>
	    /// Saves a new Folder copy (code, name, count) to Settings and highlights the folder. A
	    /// null folder becomes an empty placeholder that is still announced, but Settings is left
	    /// as it was.
	    /// </summary>
	    void selectFolder(FolderViewModel folder, bool reloadTasks = true)
	    {
	        if (folder != null)
	        {
	            Settings.CurrentFolder = new Folder(folder.Code, folder.Name, folder.Count);
	            folder.SetStyle(true);
	        }
	        else
	            folder = new FolderViewModel(new Folder(string.Empty, string.Empty, 0), "");

	        _currentFolder = folder;
	        if (reloadTasks)
	        {
	            MessagingCenter.Send(ApplicationBase.Current, Messages.FolderClickedAction, folder);
	        }
	    }

        async void OnServiceSelected(object sender, SelectedItemChangedEventArgs e)
	    { 
			var service = e.SelectedItem as ServiceViewModel;
			if (service == null)
				return;

			var url = await ConnectionHelper.CheckConnection (service.ServiceUrl, true);

			// An empty result leaves the active URL and account unchanged; the selection is cleared so
			// the same service can be tapped again.
			if (string.IsNullOrEmpty(url))
			{
				servicesListView.SelectedItem = null;
				return;
			}

			Common.Core.Helpers.Settings.Url = url;

			// The Urls list is read, one entry is changed, and the list is assigned back so the
			// setter stores it. Only the first entry whose WebServiceUrl equals the service's old
			// URL is updated.
			var urls = Common.Core.Helpers.Settings.Urls;
			var serverUrl = urls.FirstOrDefault (u => u.WebServiceUrl == service.ServiceUrl);
			if (serverUrl != null) 
			{
				service.ServiceUrl = serverUrl.FullWebServiceUrl = url;
				Common.Core.Helpers.Settings.Urls = urls;
			}

			// Both messages carry the checked URL, because ServiceUrl was reassigned above.
			if (string.IsNullOrEmpty (service.Login))
				MessagingCenter.Send (ApplicationBase.Current, Messages.AddLoginForServiceAction, service.ServiceUrl);
			else
				MessagingCenter.Send (ApplicationBase.Current, Messages.AccountChangedAction, service.ServiceUrl);

            // Clearing the selection lets the same service be tapped again.
            servicesListView.SelectedItem = null;
        }

		async void showCommonActions(object s)
		{
			// The sheet offers Change password and Exit, with Check for updates first when
			// updating is possible. The chosen localized string is matched against the resource
			// texts.
			var actions = new List<string>();
			actions.Add(Properties.Resources.ChangePassword);
			actions.Add(Properties.Resources.Exit);

		    if (UpdateHelper.CanUpdate())
		        actions.Insert(0, Properties.Resources.CheckForUpdates);
			
			var action = await DisplayActionSheet (null, Properties.Resources.Cancel, null, actions.ToArray());

			if(action==Properties.Resources.Cancel)
				return;

			if (action == Properties.Resources.Settings)
				MessagingCenter.Send (ApplicationBase.Current, Messages.OpenSettingsAction);
			else if (action == Properties.Resources.CheckForUpdates)
			    CheckForUpdates();
			else if (action == Properties.Resources.ChangePassword)
				GotoChangePassword ();
		    else if (action == Properties.Resources.Exit)
		        Logout();
        }

        #region Actions

	    void onSettingsTapped(object sender, EventArgs e)
	    {
            MessagingCenter.Send(ApplicationBase.Current, Messages.AddAccountClickedAction);
	    }

        void onLoginEnabledTapped(object sender, EventArgs e)
        {
            ViewModel.IsLoggingEnabled = !ViewModel.IsLoggingEnabled;
        }

	    /// <summary>
	    /// Writes the whole logger content to Log/log.txt under the documents folder, replacing any
	    /// earlier file. The logger is purged only after the write completes, so the next save
	    /// holds only newer entries.
	    /// </summary>
	    async void onSaveLogTapped(object sender, EventArgs e)
	    {
			var storage = DependencyService.Get<IFileSystemHelper> ().GetDocumentsFolderPath();

			var folder = await FileSystem.Current.GetFolderFromPathAsync(storage);
			var newFolder = await folder.CreateFolderAsync("Log", CreationCollisionOption.OpenIfExists);

			var logFile = await newFolder.CreateFileAsync("log.txt", CreationCollisionOption.ReplaceExisting);

			var rawLog = Plugin.SimpleLogger.CrossSimpleLogger.Current.GetAllLogContent ();

			await logFile.WriteAllTextAsync (rawLog);

			Plugin.SimpleLogger.CrossSimpleLogger.Current.PurgeLog ();
	    }

        void onCheckForUpdatesTapped(object sender, EventArgs e)
        {
            CheckForUpdates();
        }

        void onEventLogTapped(object sender, EventArgs e)
        {
            LogHelper.UploadLogActions();
        }

        void onChangePasswordTapped(object sender, EventArgs e)
        {
            GotoChangePassword();
        }

        void onExitTapped(object sender, EventArgs e)
        {
            Logout();
        }

	    async void CheckForUpdates(bool silentMode = false)
	    {
	        // The result has three meanings: an empty string ends quietly, null means the app is
	        // up to date, and any other value is the version offered for install.
	        var newVersion = await UpdateHelper.CheckUpdate();
	        if (newVersion == string.Empty)
	            return;
	        if (newVersion == null)
	        {
                // Silent mode, used by the daily check, skips the up-to-date alert.
                if(!silentMode)
                    await
                        UserDialogs.Instance.AlertAsync(Properties.Resources.YourApplicationIsUpToDate + " (" +
                                                        DependencyService.Get<IAppInfoProvider>().GetAppVersion() + ")");
	            return;
	        }

	        var isInstall =
	            await
	                DisplayAlert(Properties.Resources.Update,
	                    Properties.Resources.NewVersionOfApplication + " (" + newVersion + ") " +
	                    Properties.Resources.IsAvailableForDownloadSmallLetter,
	                    Properties.Resources.Install, Properties.Resources.Cancel);
	        if (!isInstall)
	            return;

	        // Push notifications are unsubscribed before the update starts when notification
	        // signalling is on.
	        if (Common.Core.Helpers.Settings.SignalAboutNotifications)
	        {
	            ApplicationBase.Current.UnsubscribePushNotifications();
	        }

	        await UpdateHelper.Update();
	    }

	    public void GotoChangePassword()
	    {
            MessagingCenter.Send(ApplicationBase.Current, Messages.ChangePasswordClickedAction);
	    }

	    protected async void Logout()
	    {
	        try
	        {
	            if (!await
	                DisplayAlert(Properties.Resources.ApplicationExit, Properties.Resources.ExitSure,
	                    Properties.Resources.Exit, Properties.Resources.Cancel))
	                return;

	            // MainPage's subscriptions are removed only when the first modal page is a
	            // NavigationPage showing a MainPage; otherwise the null-conditional chain skips
	            // the call.
	            if (Application.Current.MainPage.Navigation.ModalStack.Any())
	            {
	                (((Application.Current.MainPage.Navigation.ModalStack[0] as NavigationPage)?.CurrentPage) as
	                    MainPage)?.UnsubscribeMessages();
	            }

	            // Settings are cleared only after the user confirms, and before the login state is
	            // reset.
	            Settings.Clear();

	            LoginHelper.Logout();

	            // If a modal page is open it is popped back to the page below; otherwise the
	            // registration flow starts.
	            if (Application.Current.MainPage.Navigation.ModalStack.Any())
	                await Application.Current.MainPage.Navigation.PopModalAsync();
	            else
	                ApplicationBase.Current.StartRegistrationFlow();
	        }
	        catch
	        {
	        }
	    }

	    #endregion
    }
}
