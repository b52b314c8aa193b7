/*
 * Runs the app's main master-detail shell, with a side menu as master and a task list inside a
 * NavigationPage as detail. Handlers registered with MessagingCenter for messages sent by
 * ApplicationBase close the menu, push pages and switch accounts. UnsubscribeMessages removes them
 * and must use the same type arguments as each Subscribe call. Switching accounts, optionally
 * after logging in to a stored account, goes through onAccountChanged, which reloads shared state
 * and then resets or replaces the detail's current page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using SmartTask.ViewModel;
using Common.Core;

using View = Xamarin.Forms.View;
using SQLitePCL;
using SmartTask.Helpers;
using Acr.UserDialogs;
using SmartTask.Properties;
using Common.Core.WebService;
using SmartTask.Tools;
using SmartTask.ViewModel.Customizations;


namespace SmartTask.View
{
	public partial class MainPage : MasterDetailPage
	{
        /// <summary>
        /// SetDetailPage reads Settings.HasSubordinates here, so the detail page is chosen from the
        /// settings present when the page is built.
        /// </summary>
        public MainPage()
		{
			InitializeComponent();
			
            NavigationPage.SetHasNavigationBar(this, false);
            InitNavigations();
            SetMasterPage();
            SetDetailPage();
            this.IsPresentedChanged += menuVisibillityChanged;
		}

        public void InitNavigations()
        {
            // A subscription is matched by sender type, message name and argument type, so a Send
            // with another argument type does not reach these handlers.
            MessagingCenter.Subscribe<ApplicationBase>(this, Messages.ToggleSideMenuAction, (page) =>
            {
                IsPresented = !IsPresented;
            });
            MessagingCenter.Subscribe<ApplicationBase, bool>(this, Messages.MenuEnableChangedAction, (sender, enabled) =>
            {
                IsGestureEnabled = enabled;
            });
            MessagingCenter.Subscribe<ApplicationBase, FolderViewModel>(this, Messages.FolderClickedAction, (sender, folder) =>
            {
                IsPresented = false;
            });
            MessagingCenter.Subscribe<ApplicationBase, Dictionary<string, object>>(this, Messages.PersonClickedAction, (sender, args) =>
            {
                IsPresented = false;
                // The dictionary needs a string under "USERID" and a FolderViewModel under
                // "FOLDER"; a missing key or another type throws. The push goes through MainPage's
                // own Navigation, not the detail NavigationPage.
                var page = new PersonTasksPage((string)args["USERID"], (FolderViewModel)args["FOLDER"]) { Padding = DefaultValues.DefaultThickness };
                Navigation.PushAsync(page);
            });
            MessagingCenter.Subscribe<ApplicationBase, Dictionary<string, object>>(this, Messages.TaskClickedAction, (sender, taskArgs) =>
            {
                IsPresented = false;
                // The value under "ID" must be a boxed int for the unboxing cast to succeed, and
                // "LIST" must be a List<Model.TaskItem>.
                var page = new TaskDetailsPage((int)taskArgs["ID"], (List<Model.TaskItem>)taskArgs["LIST"]) { Padding = DefaultValues.DefaultThickness };
                Navigation.PushAsync(page);
            });
            MessagingCenter.Subscribe<ApplicationBase, AddTaskPage>(this, Messages.AddTaskClickedAction, (sender, addTaskPage) =>
            {
                IsPresented = false;
                Navigation.PushAsync(addTaskPage);
            });
            MessagingCenter.Subscribe<ApplicationBase>(this, Messages.ChangePasswordClickedAction, (sender) =>
            {
                IsPresented = false;
                var page = new ChangePasswordPage() { Padding = DefaultValues.DefaultThickness };
                Navigation.PushAsync(page);
            });
            MessagingCenter.Subscribe<ApplicationBase>(this, Messages.AddAccountClickedAction, (sender) =>
            {
                // The chooser is shown modally inside its own NavigationPage, so it has a
                // navigation bar. The menu's IsPresented is left as it is.
                var page = new UrlChoosePage() { Padding = DefaultValues.DefaultThickness };
                Navigation.PushModalAsync(new NavigationPage(page));
            });
            // AccountChangedAction is subscribed twice. A send without an argument only refreshes.
            // The string variant below logs in first.
            MessagingCenter.Subscribe<ApplicationBase>(this, Messages.AccountChangedAction, (sender) =>
            {
                onAccountChanged();
            });
            MessagingCenter.Subscribe<ApplicationBase, string>(this, Messages.AccountChangedAction, async (sender, serviceUrl) =>
            {
                var loading = UserDialogs.Instance.Loading(Properties.Resources.Loading);
                // The account stored for the service URL is used to log in, and the login is
                // awaited before the refresh runs, so the refresh sees the new session.
                var account = Common.Core.Helpers.Settings.Utility.FindAccountForService(serviceUrl);
                Common.Core.Helpers.LogHelper.WriteToLog("ChangeAccount", "Start change", "");
                await LoginHelper.Login(account.Login, account.Password, false, account.ServerUrl);
                loading.Hide();
                onAccountChanged();

                Common.Core.Helpers.LogHelper.WriteToLog("ChangeAccount", "Changed", "");
            });
            MessagingCenter.Subscribe<ApplicationBase, string>(this, Messages.AddLoginForServiceAction, (sender, serviceUrl) =>
            {
                // The login page opens with settings hidden, the service URL filled in, and
                // IsAccountAdding set.
                var viewModel = new AuthenticationViewModel() {HasSettings = false};
                viewModel.Url = serviceUrl;
                viewModel.IsAccountAdding = true;
                var page = new LoginPage(viewModel) { Padding = DefaultValues.DefaultThickness };
                Navigation.PushModalAsync(new NavigationPage(page));
            });
            MessagingCenter.Subscribe<ApplicationBase>(this, Messages.ServicesChangedAction, (sender) =>
            {
            });
        }

        public void SetMasterPage()
        {
            // Only iOS gets the hamburger icon file; other platforms get an empty icon string.
            Master = new SideMenuPage() { Title = "Меню", Icon = Device.RuntimePlatform == Device.iOS ? "humburger.png" : "", Padding = DefaultValues.DefaultThickness};
        }
        
        public void SetDetailPage()
        {
            Page page;
            // Without subordinates the detail shows the user's own tasks (null user and folder);
            // otherwise it shows TasksPage.
            if (!Settings.HasSubordinates)
            {
                page = new PersonTasksPage(null, null);
                page.Padding = DefaultValues.DefaultThickness;
            }
            else
            {
                page = new TasksPage();
                page.Padding = DefaultValues.DefaultThickness;
            }

            // onAccountChanged depends on Detail being a NavigationPage to reset or push pages.
            Detail = new NavigationPage(page);
        }

        /// <summary>
        /// Runs on every open or close of the menu and sets IsCommon to false on the side menu's
        /// view model. It does nothing if Master is not a SideMenuPage.
        /// </summary>
        private void menuVisibillityChanged(object sender, EventArgs e)
        {
            var sideMenu = Master as SideMenuPage;
            if (sideMenu == null)
            {
                return;
            }
            sideMenu.ViewModel.IsCommon = false;
        }

        public void UnsubscribeMessages()
        {
            MessagingCenter.Unsubscribe<ApplicationBase>(this, Messages.ToggleSideMenuAction);
            MessagingCenter.Unsubscribe<ApplicationBase, bool>(this, Messages.MenuEnableChangedAction);
            MessagingCenter.Unsubscribe<ApplicationBase, FolderViewModel>(this, Messages.FolderClickedAction);
            MessagingCenter.Unsubscribe<ApplicationBase, Dictionary<string, object>>(this, Messages.PersonClickedAction);
            MessagingCenter.Unsubscribe<ApplicationBase, Dictionary<string, object>>(this, Messages.TaskClickedAction);
            MessagingCenter.Unsubscribe<ApplicationBase, AddTaskPage>(this, Messages.AddTaskClickedAction);
            MessagingCenter.Unsubscribe<ApplicationBase>(this, Messages.ChangePasswordClickedAction);
            MessagingCenter.Unsubscribe<ApplicationBase>(this, Messages.AddAccountClickedAction);
            MessagingCenter.Unsubscribe<ApplicationBase>(this, Messages.AccountChangedAction);
            // Both AccountChangedAction subscriptions are removed separately because they differ
            // by argument type.
            MessagingCenter.Unsubscribe<ApplicationBase, string>(this, Messages.AccountChangedAction);
            MessagingCenter.Unsubscribe<ApplicationBase, string>(this, Messages.AddLoginForServiceAction);
            MessagingCenter.Unsubscribe<ApplicationBase>(this, Messages.ServicesChangedAction);
        }

        /// <summary>
        /// Returning true marks the back press as handled. On Android, at the detail's root page
        /// the press is swallowed, and deeper pages are popped one at a time with an un-awaited
        /// PopAsync. Other platforms keep the default handling.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Device.RuntimePlatform != Device.Android)
            {
                return false;
            }
            var detail = Detail;
            if (detail == null)
            {
                return false;
            }
            if (detail.Navigation.NavigationStack.Count == 1)
            {
                return true;
            }
            detail.Navigation.PopAsync();
            return true;
        }
        /// <summary>
        /// Because the method is async void, callers cannot await it. It does nothing unless the
        /// user is authenticated. It clears settings, reconnects the local database, reloads App
        /// members and resets the menu before touching the detail.
        /// </summary>
        private async void onAccountChanged()
        {
            if (!Common.Core.Helpers.Settings.IsAutenticated)
            {
                return;
            }
            IsPresented = false;
            Helpers.Settings.Clear();
            var loading = UserDialogs.Instance.Loading(Properties.Resources.Loading);
            LocalDatabase.Reconect();
            ((App)ApplicationBase.Current).ReloadMembers();
            ((SideMenuPage)Master).Reset();
            loading.Hide();
            var navigation = Detail as NavigationPage;
            if (navigation == null)
            {
                return;
            }
            // HasSubordinates is read after the reload steps above, so it reflects the state they
            // leave behind.
            if (Settings.HasSubordinates)
            {
                // If the current page already has the right type, it is reset in place. Otherwise
                // a new page is pushed on top, and the earlier pages stay below it on the stack.
                if (navigation.CurrentPage is TasksPage)
                {
                    ((TasksPage) navigation.CurrentPage).Reset();
                }
                else
                {
                    await Detail.Navigation.PushAsync(new TasksPage() { Padding = DefaultValues.DefaultThickness });
                }
            }
            else
            {
                if (navigation.CurrentPage is PersonTasksPage)
                {
                    ((PersonTasksPage)navigation.CurrentPage).Reset();
                }
                else
                {
                    await Detail.Navigation.PushAsync(new PersonTasksPage(null, null) { Padding = DefaultValues.DefaultThickness });
                }
            }
        }
	}
}
