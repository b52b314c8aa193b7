/*
 * Code-behind for a login page that forwards user actions to an AuthenticationViewModel and
 * handles page navigation. The constructor hides the navigation bar, turns remember-user on and
 * listens for URL-edit messages. After load and a short pause, it tries a silent login when the
 * user is not authenticated, the network is reachable and RememberMe is set, then switches to the
 * main page on success. The login button and the password field's Enter key both run one
 * authenticate routine.
 */
using System;
using System.Threading.Tasks;
using SmartTask.Tools;
using SmartTask.ViewModel.Customizations;
using Common.Core;
using Common.Core.View;
using Common.Core.Controls;
using Common.Core.Interfaces;
using Common.Core.Helpers;
using Common.Core.ViewModel.UrlSettingsViewModel;
using Xamarin.Forms;

namespace SmartTask.View
{
	public partial class LoginPage : LoginPageXaml
	{
		private readonly string _recoveryWidgetId = "LOGIN_REQUESTRECOVERPASSWORD";

		public LoginPage(AuthenticationViewModel viewModel): base(viewModel)
		{
			InitializeComponent();

			NavigationPage.SetHasNavigationBar(this, false);

			ViewModel.IsRememberUser = true;

			// Both subscriptions use the UrlEdit key but differ by payload. A message carrying a
			// WebServiceURLViewModel opens the editor on that URL; one without a payload opens an
			// empty editor.
			MessagingCenter.Subscribe<ApplicationBase, WebServiceURLViewModel>(this, Messages.UrlEdit, async (sender, urlViewModel) =>
			{
				await Navigation.PushAsync(new UrlEditPage(urlViewModel));
			}, null);

			MessagingCenter.Subscribe<ApplicationBase>(this, Messages.UrlEdit, (sender) =>
			{
				Navigation.PushAsync(new UrlEditPage());
			}, null);
		}

		async protected override void OnLoaded()
		{
			base.OnLoaded();

			await Task.Delay(300);

			// try autologin
			if (!Settings.IsAutenticated && Common.Core.ApplicationBase.IsNetworkReachable)
			{
				// Attemp for login
				if (Settings.RememberMe)
				{
					// Settings.IsAutenticated is read again after this call; if silent login
					// fails, the user stays on this page.
					await ViewModel.TryLoginFromCurrentSessionOrSecureStorage();

					// If is authenticated, go to main page
					if (Settings.IsAutenticated)
					{
						try
						{
							// Any exception from the page switch is swallowed, leaving the login
							// page shown.
							Common.Core.ApplicationBase.Current.GotoMainPage();
						}
						catch
						{
						}
					}
				}
			}
		}

		protected override void OnOrientationChanged(DeviceOrientation orientation)
		{
			base.OnOrientationChanged(orientation);

			ViewModel.Orientation = orientation;
		}

		void onFieldFocused(object sender, FocusEventArgs e)
		{
			ViewModel.IsKeyboardVisible = true;
		}

		void onFieldUnfocused(object sender, FocusEventArgs e)
		{
			ViewModel.IsKeyboardVisible = false;
		}

		void onAuthBySmsTapped(object sender, EventArgs e)
		{
			authByTempPass(true);
		}

		void onAuthByEmailTapped(object sender, EventArgs e)
		{
			authByTempPass(false);
		}

		async void authByTempPass(bool isSms)
		{
			await Navigation.PushAsync(new AltLoginPage(isSms));
		}

		void onAuthByGoogleTapped(object sender, EventArgs e)
		{
			ViewModel.LoginByOAuth2(3);
		}

		void onAuthByFacebookTapped(object sender, EventArgs e)
		{
			ViewModel.LoginByOAuth2(4);
		}

		async void onBackTapped(object sender, EventArgs e)
		{
			// A stack deeper than one means this page was pushed; otherwise it is closed as a
			// modal.
			if (Navigation.NavigationStack.Count > 1)
			{
				await Navigation.PopAsync();
			}
			else
			{
				await Navigation.PopModalAsync();
			}
		}

		async void onSettingsTapped(object sender, EventArgs e)
		{
			var page = new UrlChoosePage()
			{
				Padding = DefaultValues.DefaultThickness
			};

			await Navigation.PushAsync(page);
		}

		async void authenticate()
		{
			// Ignores repeated taps while an attempt is already running.
			if (ViewModel.IsBusy)
			{
				return;
			}

			LogHelper.WriteToLog("Login", "Attempt", "");

			var loginSucces = await ViewModel.AttemptToAuthenticate();

			LogHelper.WriteToLog("Login", $"Success = {loginSucces}", "");

			// Only in account-adding mode does success close this modal and broadcast the account
			// change.
			if (loginSucces && ViewModel.IsAccountAdding)
			{
				await Navigation.PopModalAsync();
				MessagingCenter.Send(ApplicationBase.Current, Messages.AccountChangedAction);
			}
		}

		void onAuthenticateTapped(object sender, EventArgs e)
		{
			authenticate();
		}

		void onEntryCompleted(object sender, EventArgs e)
		{
			var entry = (Entry)sender;

			// Pressing Enter on a blank field neither moves focus nor submits.
			if (string.IsNullOrWhiteSpace(entry.Text))
				return;

			if (entry == LoginEntry)
			{
				PasswordEntry.Focus();
			}

			if (entry == PasswordEntry)
			{
				authenticate();
			}
		}
	}
}
