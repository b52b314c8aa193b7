/*
 * Both constructors build the same form, bound to a WebServiceURLViewModel given by the caller or
 * freshly created. Saving trims the typed address and runs the connection check while the page is
 * busy. On success it stores the resolved address and then reconciles the model with the saved
 * list. It then marks the current entry, writes the list back and closes the page.
 */
using System;
using System.Linq;
using Common.Core.Helpers;
using Common.Core.ViewModel;
using Common.Core.ViewModel.UrlSettingsViewModel;
using Xamarin.Forms;

namespace Common.Core.View
{
    /// <summary>
    /// Edits one web-service address. Saving checks the connection, stores the full address,
    /// adds the address to Settings.Urls when it is new and makes it the current one.
    /// </summary>
    public class UrlEditPage : BaseContentPage<WebServiceURLViewModel>
    {
        /// <summary>
        /// An empty editor for a new address.
        /// </summary>
        public UrlEditPage()
        {
            build();
        }

        public UrlEditPage(WebServiceURLViewModel viewModel) : base(viewModel)
        {
            build();
        }

        private void build()
        {
            Title = "Address";

            var titleEntry = new Entry { Placeholder = "Title" };
            titleEntry.SetBinding(Entry.TextProperty, nameof(WebServiceURLViewModel.Title));

            var urlEntry = new Entry { Placeholder = "Web-service address", Keyboard = Keyboard.Url };
            urlEntry.SetBinding(Entry.TextProperty, nameof(WebServiceURLViewModel.WebServiceUrl));

            var saveButton = new Button { Text = "Save" };
            saveButton.SetBinding(IsEnabledProperty, nameof(BaseViewModel.IsNotBusy));
            saveButton.Clicked += onSaveClicked;

            Content = new StackLayout
            {
                Padding = new Thickness(20, 10),
                Spacing = 15,
                Children = { titleEntry, urlEntry, saveButton }
            };
        }

        private async void onSaveClicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ViewModel.WebServiceUrl))
                return;

            string fullUrl;
            ViewModel.IsBusy = true;
            try
            {
                // The typed address is trimmed before the check, so surrounding spaces never reach
                // the saved full address.
                fullUrl = await ConnectionHelper.CheckConnection(ViewModel.WebServiceUrl.Trim(), true);
            }
            finally
            {
                // Clearing the busy flag in finally re-enables the Save button even when the check
                // throws.
                ViewModel.IsBusy = false;
            }

            // The check has told the user why it failed; the page stays open.
            if (string.IsNullOrEmpty(fullUrl))
                return;

            ViewModel.FullWebServiceUrl = fullUrl;
            // A blank title falls back to the typed address, so every saved entry shows some text.
            if (string.IsNullOrWhiteSpace(ViewModel.Title))
                ViewModel.Title = ViewModel.WebServiceUrl;

            var urls = Settings.Urls;
            // A model that is already in the list is kept as it is. Otherwise an entry with the
            // same full address is looked up, so saving a known address again updates that entry
            // instead of adding a duplicate.
            var saved = urls.Contains(ViewModel) ? ViewModel : urls.FirstOrDefault(url => url.FullWebServiceUrl == fullUrl);
            if (saved == null)
            {
                urls.Add(ViewModel);
            }
            else if (saved != ViewModel)
            {
                // Only the stored entry gets the new title and typed address; the edited instance
                // is not added to the list.
                saved.Title = ViewModel.Title;
                saved.WebServiceUrl = ViewModel.WebServiceUrl;
            }

            Settings.Url = fullUrl;
            // Exactly the entries whose full address equals the new one are marked current; every
            // other entry is cleared.
            foreach (var url in urls)
            {
                url.IsCurrent = url.FullWebServiceUrl == fullUrl;
            }

            // Assigning the list back is what saves the edits and the new current marks.
            Settings.Urls = urls;

            await Navigation.PopAsync();
        }
    }
}
