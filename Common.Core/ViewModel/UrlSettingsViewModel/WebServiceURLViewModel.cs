using System.Windows.Input;
using Common.Core.Tools;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Common.Core.ViewModel.UrlSettingsViewModel
{
    /// <summary>
    /// One web-service address: its title, the address the user typed, the full address the
    /// connection check resolved and whether it is the one in use. Settings.Urls stores these.
    /// </summary>
    public class WebServiceURLViewModel : BaseViewModel
    {
        private string _webServiceUrl;
        private string _fullWebServiceUrl;
        private bool _isCurrent;
        private ICommand _scanCommand;

        public WebServiceURLViewModel()
        {
        }

        public string WebServiceUrl
        {
            get { return _webServiceUrl; }
            set { SetPropertyChanged(ref _webServiceUrl, value); }
        }

        public string FullWebServiceUrl
        {
            get { return _fullWebServiceUrl; }
            set { SetPropertyChanged(ref _fullWebServiceUrl, value); }
        }

        public bool IsCurrent
        {
            get { return _isCurrent; }
            set { SetPropertyChanged(ref _isCurrent, value); }
        }

        /// <summary>
        /// Asks the page showing this address to scan it from a QR code ("ScanBarcode").
        /// </summary>
        [JsonIgnore]
        public ICommand ScanCommand
        {
            get
            {
                return _scanCommand ?? (_scanCommand = new Command(() =>
                    MessagingCenter.Send<WebServiceURLViewModel>(this, Messages.ScanBarcode)));
            }
        }
    }
}
