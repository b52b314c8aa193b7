/*
 * Lets the user pick a performer from a searchable list. The constructor starts loading members
 * through the view model, and search events rebuild its filtered list. Picking a person looks up
 * that person's contact by user id in the local database, raises PerformerSelected with it, then
 * pops the page.
 */
using System;
using Common.Core.Helpers;
using Common.Core.Model;
using Common.Core.ViewModel;
using SmartTask.Properties;
using SmartTask.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartTask.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PerformersPage
	{
		#region Properties

		public event EventHandler<PerformerSelectEventArgs> PerformerSelected;

		#endregion

		#region Ctor

		public PerformersPage()
		{
			InitializeComponent();

			NavigationPage.SetHasNavigationBar(this, false);
			NavigationPage.SetBackButtonTitle(this, "Назад");

			// Because init is async void, the constructor returns before loading finishes.
			init();
		}

		#endregion

		#region Protected methods

		protected override async void OnLoaded()
		{
			base.OnLoaded();
		}

		#endregion

		#region Private methods

		private async void init()
		{
			LogHelper.WriteToLog("LoadPerformers", "Request", "");

			await ViewModel.LoadMembers();

			LogHelper.WriteToLog("LoadPerformers", "Response", "");
		}

		private async void onBackTapped(object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}

		private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
		{
			ViewModel.SearchText = e.NewTextValue;
			// SearchText is set first so the filter uses the new text.
			ViewModel.MakeFilteredPersons();
		}

		private void OnSearchDone(object sender, EventArgs e)
		{
			ViewModel.MakeFilteredPersons();
		}

		private void OnRefreshPersons(object sender, EventArgs e)
		{
			// This only stops the spinner; nothing is reloaded.
			personsListView.IsRefreshing = false;
		}
		
		private async void OnPersonSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var person = e.SelectedItem as PersonViewModel;

			// Clearing SelectedItem below fires this handler again with null, and this check ends
			// that call.
			if (person == null) return;

			var contact = await Helpers.LocalDatabase.Instance.GetContactAsync(person.UserId);

			// The event fires before the pop, so subscribers get the contact while this page is
			// still shown.
			PerformerSelected?.Invoke(this, new PerformerSelectEventArgs(contact));

			await Navigation.PopAsync();

			personsListView.SelectedItem = null;
		}

		#endregion
	}

	public class PerformersPageXaml:BaseContentPage<ViewModel.PerformersPageViewModel>
	{}

	public class PerformerSelectEventArgs:EventArgs
	{
		public Contact Performer { get; set; }

		public PerformerSelectEventArgs()
		{
		}

		public PerformerSelectEventArgs(Contact performer)
		{
			Performer = performer;
		}
	}
}
