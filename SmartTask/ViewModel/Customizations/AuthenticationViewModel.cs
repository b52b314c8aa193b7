/*
 * Customizes the shared sign-in view model with this app's logo, a settings gear icon and a
 * settings flag that is on by default. It also lets Url be overridden locally.
 */
using Xamarin.Forms;
using Common.Core.WebService;

namespace SmartTask.ViewModel.Customizations
{
    public class AuthenticationViewModel : Common.Core.ViewModel.AuthenticationViewModel
    {
        private string _settingsImage;
        private bool _hasSettings;
        private string _url;

        public AuthenticationViewModel()
        {
            HasSettings = true;
            LogoImage = "logo_smarttask.png";
            SettingsImage = "gear.png";
        }

        public string SettingsImage
        {
            get { return _settingsImage; }
            set
            {
                SetPropertyChanged(ref _settingsImage, value);
            }
        }

        public bool HasSettings
        {
            get { return _hasSettings; }
            set
            {
                SetPropertyChanged(ref _hasSettings, value);
            }
        }

        /// <summary>
        /// This is computed on each read. With HasSettings true (the constructor's default) the
        /// width is 0; with false it is 48.
        /// </summary>
        public GridLength ToolbarLength => new GridLength(HasSettings ? 0 : 48);

        public override string Url
        {
            // Until a value is set, reads fall through to the base Url. Setting null restores that
            // fallback.
            get { return _url ?? base.Url; }
            set
            {
                _url = value;
            }
        }
    }
}
