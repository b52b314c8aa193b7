/*
 * Shows the list of web service addresses and lets the user add, edit, delete or pick one. Picking
 * a row checks the connection and saves the full address it returns as the current Settings.Url,
 * then leaves the page. Add and edit open UrlAddPage and react to its UrlAdded and UrlEdited
 * events, and every change to the list is announced with ServicesChangedAction through
 * MessagingCenter.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using SmartTask.View.Cell;
using Common.Core;
using Common.Core.Helpers;
using Common.Core.ViewModel;
using Common.Core.ViewModel.UrlSettingsViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SmartTask.Tools;
using SmartTask.ViewModel;
using SmartTask.ViewModel.Customizations;
using AuthenticationViewModel = SmartTask.ViewModel.Customizations.AuthenticationViewModel;

namespace SmartTask.View
{
	public partial class UrlChoosePage : UrlChoosePageXaml
	{
		public UrlChoosePage()
		{
			initialize();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// This runs on every appearance, so it also runs after coming back from the add, edit
			// or login pages pushed from here.
			ViewModel.AdjustColoring();
		}

		private void initialize()
		{
			InitializeComponent();

			NavigationPage.SetHasNavigationBar(this, false);

			ViewModel.ToolbarTitle = Properties.Resources.ChooseAddress;
		}

		/// <summary>
		/// With more than one page on the stack, this page was pushed and is popped; otherwise the
		/// whole modal stack is closed.
		/// </summary>
		private async void onBackTapped(object sender, EventArgs e)
		{
			if (Navigation.NavigationStack.Count > 1)
			{
				await Navigation.PopAsync();
			}

			else
			{
				await Navigation.PopModalAsync();
			}
		}

		private void add(object sender, EventArgs args)
		{
			var urlAddingPage = new UrlAddPage
			{
				Padding = DefaultValues.DefaultThickness
			};

			// Runs when UrlAddPage raises UrlAdded; null arguments or a missing view model add
			// nothing.
			urlAddingPage.UrlAdded += (s, evArgs) =>
			{
				if (evArgs == null || evArgs.UrlViewModel == null)
					return;

				// Duplicates are matched on FullWebServiceUrl (the typed address while it is not checked
				// yet) and dropped silently, with no change message sent.
				var isUnique = ViewModel.WebServiceURLs.All(url => (url.FullWebServiceUrl ?? url.WebServiceUrl) != (evArgs.UrlViewModel.FullWebServiceUrl ?? evArgs.UrlViewModel.WebServiceUrl));

				if (isUnique)
				{
					ViewModel.WebServiceURLs.Add(evArgs.UrlViewModel);
					MessagingCenter.Send(ApplicationBase.Current, Messages.ServicesChangedAction);
				}
			};

			// The push is not awaited, so the method returns while navigation is still running.
			Navigation.PushAsync(urlAddingPage);
		}

		private void openLoginPage(WebServiceURLViewModel urlViewModel)
		{
			// Builds a login model for adding an account to the chosen address, with no settings;
			// Url takes the full address that checkUrl has just stored.
			var loginViewModel = new AuthenticationViewModel
			{
				HasSettings = false,
				Url = urlViewModel.FullWebServiceUrl,
				IsAccountAdding = true
			};

			var loginPage = new LoginPage(loginViewModel)
			{
				Padding = DefaultValues.DefaultThickness
			};

			Navigation.PushAsync(loginPage);
		}

		private void onUrlChecked(object sender, UrlCheckedEventArgs args)
		{
			checkUrl(args.UrlViewModel);
		}

		/// <summary>
		/// List selection leads into the same checkUrl as the cell event handled above.
		/// </summary>
		private void OnUrlChecked(object sender, SelectedItemChangedEventArgs e)
		{
			var urlViewModel = e.SelectedItem as WebServiceURLViewModel;

			if (urlViewModel == null)
				return;

			// Clearing the selection lets the same row be picked again; the ItemSelected event
			// this raises has a null item, which the check above ignores.
			UrlsListView.SelectedItem = null;

			checkUrl(urlViewModel);
		}

		private async void checkUrl(WebServiceURLViewModel urlViewModel)
		{
			// The address as typed is checked, and the full service address it resolves to comes
			// back, or an empty value on failure.
			var fullUrl = await ConnectionHelper.CheckConnection(urlViewModel.WebServiceUrl, true);

			if (string.IsNullOrEmpty(fullUrl))
				return; // Если ссылка проверилась неправильно, не даем ее изменить пользователю

			urlViewModel.FullWebServiceUrl = Settings.Url = fullUrl;
			// Assigning the property to itself runs its setter again, after the full address was
			// written into one of the list's items.
			Settings.Urls = Settings.Urls;
			UserDialogs.Instance.Toast(Properties.Resources.SuccessfullyConnected);

			// Runs after Settings.Url has changed, so it already sees the new current address.
			ViewModel.RefreshCurrent();

			if (Navigation.NavigationStack.Count > 1)
			{
				await Navigation.PopAsync();
			}

			else
			{
				// если при переходе на эту страницу выбора адреса не было ни одного аккаунта и не было экрана логина
				// то после клика на любой адрес ничего не происходило, а нужно перенаправить
				// на страницу логина со всеми необходимыми параметрами
				// если (на всякий случай) адрес совпадет с хранящимся в настройках аккаунтом,
				// то сработает навигация назад, а не на страницу логина
				if (Settings.Utility.FindAccountForService(fullUrl) == null)
				{
					openLoginPage(urlViewModel);
				}

				else
				{
					await Navigation.PopModalAsync();
					// The message carries the full address of the service whose account is now in
					// use.
					MessagingCenter.Send(ApplicationBase.Current, Messages.AccountChangedAction, fullUrl);
				}
			}
		}

		private void OnDeleteClicked(object sender, EventArgs e)
		{
            // The menu item's CommandParameter is the row's view model; the current address can't
            // be removed.
            var url = (WebServiceURLViewModel)((MenuItem)sender).CommandParameter;

			if (url.IsCurrent)
			{
                UserDialogs.Instance.Toast(Properties.Resources.RemovingOfCurrentAddressIsForbidden);

				return;
			}

			ViewModel.WebServiceURLs.Remove(url);
			MessagingCenter.Send(ApplicationBase.Current, Messages.ServicesChangedAction);
		}

		private void OnEditClicked(object sender, EventArgs e)
		{
			var urlViewModel = (WebServiceURLViewModel)((MenuItem)sender).CommandParameter;
			// The selection is cleared before the null check, so it is cleared even when nothing
			// is edited.
			UrlsListView.SelectedItem = null;

			if (urlViewModel == null)
				return;

			var urlEditingPage = new UrlAddPage(urlViewModel)
			{
				Padding = DefaultValues.DefaultThickness
			};

			urlEditingPage.UrlEdited += (s, evArgs) =>
			{
				// The edited model is an item in this list, so saving the whole list also saves
				// the edit.
				Settings.Urls = ViewModel.WebServiceURLs;
				MessagingCenter.Send(ApplicationBase.Current, Messages.ServicesChangedAction);
			};

			Navigation.PushAsync(urlEditingPage);
		}
	}

	/// <summary>
	/// Non-generic base class that fixes the page's view model type to UrlChooseViewModel.
	/// </summary>
	public class UrlChoosePageXaml : BaseContentPage<UrlChooseViewModel>
	{
	}
}
