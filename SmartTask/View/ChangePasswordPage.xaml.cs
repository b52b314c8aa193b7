/*
 * A password-change page that runs in one of two modes, chosen by the flag passed to the second
 * constructor. In forced mode, backing out logs the user out and a successful change opens the
 * main page. Otherwise both backing out and success pop the page. The view model performs the
 * change request, and the page only routes the result.
 */
using System;
using System.Linq;
using Common.Core;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.WebService;
using SmartTask.Properties;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartTask.View
{
	public partial class ChangePasswordPage : ChangePasswordPageXaml
	{
		/// <summary>
		/// Only the second constructor sets this, so the parameterless constructor leaves it false
		/// and the change stays optional.
		/// </summary>
		private bool _needChange;

		public ChangePasswordPage ()
		{
			InitializeComponent ();
            NavigationPage.SetHasNavigationBar(this, false); 
        }

        public ChangePasswordPage(bool needForceChange) : this()
        {
            _needChange = needForceChange;
        }

	    protected override async void OnLoaded()
		{
			base.OnLoaded ();
		}

        protected override void OnOrientationChanged(DeviceOrientation orientation)
        {
            base.OnOrientationChanged(orientation);

            if (Device.Idiom != TargetIdiom.Phone) return;

            // On phones in portrait the logo row collapses to zero height; in landscape it is 170
            // high only when a logo image is set.
            ViewModel.LogoImageHeight = orientation == DeviceOrientation.Portrait
                ? new GridLength(0)
                : string.IsNullOrEmpty(ViewModel.LogoImage) ? new GridLength(0) : new GridLength(170);
        }

        async void onBackTapped(object sender, EventArgs e)
        {
            if (_needChange)
            {
                Logout();
            }
            else
            {
                await Navigation.PopAsync();
            }
        }

        protected async void Logout()
        {
            // If the first modal is a navigation page showing the main page, its message
            // subscriptions are removed before the user is cleared.
            if (Application.Current.MainPage.Navigation.ModalStack.Any())
            {
                ((Application.Current.MainPage.Navigation.ModalStack[0] as NavigationPage)?.CurrentPage as MainPage)?.UnsubscribeMessages();
            }

            Settings.UserId = null;
            LoginHelper.Logout();

            // When a modal is open, closing it returns to the page beneath; otherwise the
            // registration flow starts again.
            if (Application.Current.MainPage.Navigation.ModalStack.Any())
            {
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
            else
            {
                ApplicationBase.Current.StartRegistrationFlow();
            }
        }

        async void onChangePasswordClicked(object sender, EventArgs e)
        {
			LogHelper.WriteToLog("ChangePassword", "Request for change", "");
            var success = await ViewModel.AttemptToChangePass ();
			LogHelper.WriteToLog("ChangePassword", string.Format("Response with success={0}", success), "");

            if (success)
            {
                if (_needChange)
                {
                    ApplicationBase.Current.GotoMainPage();
                }
                else
                {
                    await Navigation.PopAsync();
                }
                
                // The toast appears only after navigation has started, whichever mode the page is
                // in.
                Acr.UserDialogs.UserDialogs.Instance.Toast(Properties.Resources.PasswordChanged);
            }

        }
	}
}
