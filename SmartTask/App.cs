using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using Acr.UserDialogs;
using Common.Core;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.Model;
using Common.Core.Repository;
using Common.Core.ViewModel;
using Plugin.FilePicker;
using Plugin.Permissions;
using SmartTask.Controls;
using SmartTask.Helpers;
using SmartTask.Model;
using SmartTask.Repository;
using SmartTask.Tools;
using SmartTask.View;
using SmartTask.ViewModel;
using SmartTask.ViewModel.Customizations;
using Xamarin.Forms;
using LocalDatabase = SmartTask.Helpers.LocalDatabase;
using MenuItem = Common.Core.Model.MenuItem;
using Settings = SmartTask.Helpers.Settings;

namespace SmartTask
{
    /// <summary>
    /// SmartTask application class
    /// </summary>
    public class App: ApplicationBase
    {
        /// <summary>
        /// Gets the application Id.
        /// </summary>
        /// <value>The application identifier.</value>
        public override string AppId
        {
            get { return "SMARTTASK"; }
        }

        /// <summary>
        /// Gets the main application color.
        /// </summary>
        /// <value>The main application color.</value>
        public override string MainAppColorHex
        {
            get { return "#91C04F"; }
        }

        /// <summary>
        /// Gets a value indiciating whether change url is allowed for user or ot.
        /// </summary>
        /// <value><c>true</c> if allow change url; otherwise, <c>false</c>.</value>
        public override bool AllowToChangeUrl
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indiciating whether push notificaions is enabled
        /// </summary>
        /// <value><c>true</c> if push notifications enabled; otherwise, <c>false</c>.</value>
        public override bool PushNotificationsEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indiciating whether native http client is used for network requests.
        /// </summary>
        public override bool UseNativeHttpClient
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether sms auth is allowed.
        /// </summary>
        /// <value><c>true</c> if allow sms auth; otherwise, <c>false</c>.</value>
        public override bool AllowSmsAuth
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether email auth is allowed.
        /// </summary>
        /// <value><c>true</c> if allow email auth; otherwise, <c>false</c>.</value>
        public override bool AllowEmailAuth
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether Google auth is allowed.
        /// </summary>
        /// <value><c>true</c> if allow Google auth; otherwise, <c>false</c>.</value>
        public override bool AllowGoogleAuth
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether Facebook aith is allowed.
        /// </summary>
        /// <value><c>true</c> if allow Facebook auth; otherwise, <c>false</c>.</value>
        public override bool AllowFacebookAuth
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the default culture for application.
        /// </summary>
        /// <value>The default culture.</value>
        public override string DefaultCulture
        {
            get { return "uk"; }
        }

        /// <summary>
        /// Gets the default url for web-service.
        /// </summary>
        /// <value>The default URL.</value>
        public override string DefaultUrl
        {
            get { return "https://smarttask.example/ws/webservice.asmx"; }
        }

        /// <summary>
        /// Gets the autoconfig URL prefix for the paricular application
        /// </summary>
        public override string AutoConfigUrlPrefix
        {
            get { return "smarttask.2018.itconfig"; }
        }

        /// <summary>
        /// Gets the database storage name
        /// </summary>
        /// <value>The name of the database storage.</value>
        public override string DatabaseStorage
        {
            // The name hashes app id, login and url together, so each user and server pair gets
            // its own local database file; changing any of the three switches to a different file.
            get { return xBrainLab.Security.Cryptography.MD5.GetHashString(string.Format("{0}{1}{2}", AppId, Common.Core.Helpers.Settings.UserLogin, Common.Core.Helpers.Settings.Url)); }
        }

        /// <summary>
        /// General login page for application.
        /// </summary>
        /// <value>The login page.</value>
        public override Page LoginPage
        {
            get { return new LoginPage(new ViewModel.Customizations.AuthenticationViewModel()); }
        }

        /// <summary>
        /// Registers all custom types for application.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            DependencyService.Register<Common.Core.ViewModel.WelcomeViewModel, ViewModel.WelcomeViewModel>();
            DependencyService.Register<Common.Core.ViewModel.AuthenticationViewModel, ViewModel.Customizations.AuthenticationViewModel>();

            // Team data is reloaded after every completed sign-in so Settings.Head and
            // Settings.Members match the signed-in user.
            MessagingCenter.Subscribe<ApplicationBase>(this, Messages.AuthenticationComplete, (arg) =>
            {
                ReloadMembers();
            });

            // Culture is forced to "uk" on every start, so any value saved earlier in
            // Settings.Culture is overwritten before the resources read it.
            Settings.Culture = "uk";

            // Must run after Settings.Culture is set, since the resource strings are resolved with
            // this culture.
            SmartTask.Properties.Resources.Culture = new CultureInfo(Settings.Culture);

            MessagingCenter.Subscribe<ApplicationBase, NotificationPayload>(this, Messages.IncomingPayloadReceived, (sender, payload) =>
            {
                onNotificationReceived(payload);
            });

            Settings.Sound = true;
			Settings.IsLoggingEnabled = true;
        }

        /// <summary>
        /// Starts the registration flow.
        /// </summary>
        public override void StartRegistrationFlow()
        {
            MainPage = new NavigationPage(LoginPage);
        }

        /// <summary>
        /// Gotos the main page.
        /// </summary>
        public override void GotoMainPage()
        {
            // On first start there is no page yet, so the main page becomes the root; otherwise it
            // is pushed modally over the current one.
            if (MainPage == null)
            {
                (MainPage as MainPage)?.UnsubscribeMessages();

                Device.BeginInvokeOnMainThread(() =>
                {
                    MainPage = new NavigationPage(new MainPage());
                });

                return;
            }

            (MainPage as MainPage)?.UnsubscribeMessages();
            // The old main page is unsubscribed first so it stops handling messages once the new
            // main page is shown.
            MainPage.Navigation.PushModalAsync(new NavigationPage(new MainPage()));
        }

        public void ReloadMembers()
        {
            // The user id is fetched only once; when the contact lookup returns nothing, UserId
            // stays empty and the lookup is tried again on the next reload.
            if (string.IsNullOrEmpty(Settings.UserId))
            {
                var currentUser = AsyncHelpers.RunSync(() =>
                    ContactsRepository.UpdateContacts(new List<Contact> { new Contact(Settings.UserLogin) }, true, true));
                if (currentUser != null && currentUser.Count > 0)
                {
                    AsyncHelpers.RunSync(() => LocalDatabase.Instance.UpdateOrSaveContactAsync(currentUser[0]));
                    Settings.UserId = currentUser[0].UserId;
                }
            }

            // A null result from the repository is treated as an empty team, so Members is never
            // null afterwards.
            var teamMembers = AsyncHelpers.RunSync(MemberRepository.LoadTeamMembers)?? new List<TeamMember>();
            // Only the first member marked as head is taken out; any further members marked as
            // head stay in Members.
            var head = (teamMembers.FirstOrDefault(tm => tm.IsHead));
            if (head != null)
            {
                Settings.Head = head.UserId;
                // The head is removed so Members holds only the other team members; with no head,
                // Head keeps its previous value.
                teamMembers.Remove(head);
            }

            Settings.Members = teamMembers;
        }

        /// <summary>
        /// Occurs when notification received.
        /// </summary>
        /// <param name="payload">The payload.</param>
        private void onNotificationReceived(NotificationPayload payload)
        {
            // Action notifications ask the user first and navigate only when they accept; other
            // types navigate straight away.
            if (payload.NotificationInteractionType == NotificationInteractionType.ACTION)
            {
                UserDialogs.Instance.Confirm(new ConfirmConfig()
                {
                    Message = payload.Message,
                    OkText = SmartTask.Properties.Resources.Show,
                    CancelText = SmartTask.Properties.Resources.Cancel,
                    OnAction = (confirmed) =>
                    {
                        if (!confirmed)
                            return;

                        // The payload is cast to a string-keyed dictionary; any other payload type
                        // throws here.
                        navigateToDocument((Dictionary<string, object>)payload.Payload);
                    }
                });
            }
            else
            {
                navigateToDocument((Dictionary<string, object>)payload.Payload);
            }
        }

        /// <summary>
        /// Navigates to the document.
        /// </summary>
        /// <param name="additional">The payload payload.</param>
        private void navigateToDocument(Dictionary<string, object> additional)
        {
	        try
	        {
				// Only payloads with a TASKID key open a page; any other payload is ignored.
				if (additional.ContainsKey("TASKID"))
		        {
			        // The page opens on the first modal page, or on the main page when none is open (it is the
			        // root after a start with a kept session); Convert.ToInt32 throws on a non-numeric id, and
			        // that error is logged rather than shown.
			        var detailsPage = new TaskDetailsPage(Convert.ToInt32(additional["TASKID"]), new List<TaskItem>())
			        {
				        Padding = DefaultValues.DefaultThickness
			        };
			        ((this.MainPage.Navigation.ModalStack.FirstOrDefault() ?? this.MainPage) as NavigationPage)?.CurrentPage.Navigation.PushAsync(detailsPage);
		        }
	        }
	        catch(Exception exc)
	        {
				LogHelper.WriteToLog(exc);
	        }
        }
    }
}
