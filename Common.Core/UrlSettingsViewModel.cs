using System.Collections.ObjectModel;
using Common.Core.Helpers;
using Common.Core.ViewModel;

namespace Common.Core
{
    /// <summary>
    /// The list of saved web-service addresses. Common.Core.ViewModel.UrlSettingsViewModel is the
    /// namespace of the address type, so this class lives in Common.Core.
    /// </summary>
    public class UrlSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the same instances as Settings.Urls, so an edited item is saved by assigning
        /// Settings.Urls again; an added or removed address is saved at once.
        /// </summary>
        public ObservableCollection<global::Common.Core.ViewModel.UrlSettingsViewModel.WebServiceURLViewModel> WebServiceURLs { get; }

        public UrlSettingsViewModel()
        {
            WebServiceURLs = new ObservableCollection<global::Common.Core.ViewModel.UrlSettingsViewModel.WebServiceURLViewModel>(Settings.Urls);
            WebServiceURLs.CollectionChanged += (sender, e) => Settings.Urls = WebServiceURLs;
            AdjustColoring();
        }

        /// <summary>
        /// Marks the address in use (Settings.Url) as current and clears the mark on the others.
        /// </summary>
        public void AdjustColoring()
        {
            var currentUrl = Settings.Url;
            foreach (var url in WebServiceURLs)
            {
                url.IsCurrent = url.FullWebServiceUrl == currentUrl;
            }
        }

        /// <summary>
        /// The app's address type derives from this name.
        /// </summary>
        public class WebServiceURLViewModel : global::Common.Core.ViewModel.UrlSettingsViewModel.WebServiceURLViewModel
        {
        }
    }
}
