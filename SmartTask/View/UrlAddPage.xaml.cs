/*
 * Lets the user add a new web service address or edit an existing one, with the parameterless
 * constructor meaning add and the view-model constructor meaning edit. The toolbar button copies
 * both entries into the view model, checks the connection, stores the returned full URL, closes
 * the page and raises UrlAdded or UrlEdited. The back handler saves the entries without a
 * connection check. While the page is visible, a ScanBarcode message opens a barcode scanner whose
 * result fills in the address.
 */
using Acr.UserDialogs;
using Common.Core.Controls;
using Common.Core.Helpers;
using Common.Core.Tools;
using Common.Core.ViewModel;
using Common.Core.ViewModel.UrlSettingsViewModel;
using SmartTask.Properties;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace SmartTask.View
{
	public partial class UrlAddPage : UrlAddPageXaml
	{
		private readonly bool _isNew;

		public event EventHandler<UrlAddedEventArgs> UrlAdded;

		public event EventHandler UrlEdited;

		private readonly Color _connectedColor = Color.FromHex("#77D065");

		public UrlAddPage()
		{
			_isNew = true;
			initialize();
		}

		public UrlAddPage(WebServiceURLViewModel viewModel) : base(viewModel)
		{
			_isNew = false;
			initialize();
		}

		private void initialize()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
			TitleLabel.Text = _isNew ? Properties.Resources.AddressAdding : Properties.Resources.AddressEditing;

			// The current address cannot be retyped or rescanned; only its title stays editable.
			if (ViewModel.IsCurrent) {
				UrlEntry.IsEnabled = ScanButton.IsEnabled = false;
			}

			var button = new ToolbarItem
			{
				Text = Properties.Resources.Back,
				Order = ToolbarItemOrder.Primary,
				Icon = "accept_white.png"
			};

			button.Clicked += (sender, args) => connect();
			ToolbarItems.Add(button);
		}

		private async void connect()
		{
			ViewModel.Title = TitleEntry.Text;
			ViewModel.WebServiceUrl = UrlEntry.Text;

			string url = await ConnectionHelper.CheckConnection(ViewModel.WebServiceUrl);

			// On an empty result the page stays open, but Title and WebServiceUrl already hold the
			// typed values.
			if (string.IsNullOrEmpty(url))
				return;

			ViewModel.FullWebServiceUrl = url;
			UserDialogs.Instance.Toast(Properties.Resources.SuccessfullyConnected);

			// Listeners are notified only after the page has closed, and IsCurrent is set after
			// they run.
			await Navigation.PopAsync();

			if (_isNew) {
				UrlAdded?.Invoke(this, new UrlAddedEventArgs(ViewModel));
			} else {
				UrlEdited?.Invoke(this, new EventArgs());
			}

			ViewModel.IsCurrent = true;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Pushing the scanner makes this page disappear and unsubscribe, so each return
			// re-subscribes and at most one handler is registered.
			MessagingCenter.Subscribe<WebServiceURLViewModel>(this, Messages.ScanBarcode, async (model) =>
			 {
				 var scanPage = new ZXingScannerPage
				 {
					 DefaultOverlayTopText = Properties.Resources.BringCameraToBarcode,
					 DefaultOverlayBottomText = Properties.Resources.ScanWillBePerformedAutomatically
				 };

				 scanPage.OnScanResult += (result) =>
				 {
					 scanPage.IsScanning = false;

					 // Navigation and the model update are marshalled to the main thread.
					 Device.BeginInvokeOnMainThread(async () =>
					 {
						 await Navigation.PopAsync();

						 // A null or blank scan still closes the scanner but leaves the model
						 // unchanged.
						 if (!string.IsNullOrWhiteSpace(result?.Text)) {
							 model.WebServiceUrl = model.FullWebServiceUrl = result.Text;
						 }
					 });
				 };

				 await Navigation.PushAsync(scanPage);
			 });
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			MessagingCenter.Unsubscribe<WebServiceURLViewModel>(this, Messages.ScanBarcode);
		}

		async void onBackTapped(object sender, EventArgs e)
		{
			// A new page with both fields blank closes without asking.
			if (_isNew && string.IsNullOrWhiteSpace(TitleEntry.Text) && string.IsNullOrWhiteSpace(UrlEntry.Text)) {
				await Navigation.PopAsync();
				return;
			}

			if (string.IsNullOrWhiteSpace(TitleEntry.Text) || string.IsNullOrWhiteSpace(UrlEntry.Text)) {
				// Answering No discards the input and closes; Yes keeps the page open.
				if (!await UserDialogs.Instance.ConfirmAsync(Properties.Resources.NotAllFieldsAreFilled, null, Properties.Resources.Yes, Properties.Resources.No)) {
					await Navigation.PopAsync();
				}
				return;
			}

			if (_isNew) {
				ViewModel.Title = TitleEntry.Text;
				ViewModel.WebServiceUrl = UrlEntry.Text;
				UrlAdded?.Invoke(this, new UrlAddedEventArgs(ViewModel));
			} else if (ViewModel.Title != TitleEntry.Text || ViewModel.WebServiceUrl != UrlEntry.Text) {
				ViewModel.Title = TitleEntry.Text;
				ViewModel.WebServiceUrl = UrlEntry.Text;
				UrlEdited?.Invoke(this, new EventArgs());
			}

			await Navigation.PopAsync();
		}
	}

	public class UrlAddPageXaml : BaseContentPage<WebServiceURLViewModel>
	{
		public UrlAddPageXaml()
		{
		}

		public UrlAddPageXaml(WebServiceURLViewModel viewModel) : base(viewModel)
		{
		}
	}

	public class UrlAddedEventArgs : EventArgs
	{
		public WebServiceURLViewModel UrlViewModel { set; get; }

		public UrlAddedEventArgs()
		{
		}

		public UrlAddedEventArgs(WebServiceURLViewModel urlViewModel)
		{
			UrlViewModel = urlViewModel;
		}
	}
}
