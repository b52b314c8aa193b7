/*
 * Holds the welcome screen's two label texts and the sign-in button's text and colour as bindable
 * properties. Each setter raises PropertyChanged only when the new value differs from the stored
 * one.
 */
using Xamarin.Forms;

namespace Common.Core.ViewModel
{
    /// <summary>
    /// Texts and colour of the welcome screen; an app registers its own subclass with
    /// DependencyService.
    /// </summary>
    public class WelcomeViewModel : BaseViewModel
    {
        private string _firstLabelText;
        private string _secondLabelText;
        private string _authButtonText;
        private Color _authButtonColor;

        public string FirstLabelText
        {
            get { return _firstLabelText; }
            set { SetPropertyChanged(ref _firstLabelText, value); }
        }

        public string SecondLabelText
        {
            get { return _secondLabelText; }
            set { SetPropertyChanged(ref _secondLabelText, value); }
        }

        public string AuthButtonText
        {
            get { return _authButtonText; }
            set { SetPropertyChanged(ref _authButtonText, value); }
        }

        /// <summary>
        /// The colour is compared by value, so setting the same colour again raises no
        /// notification.
        /// </summary>
        public Color AuthButtonColor
        {
            get { return _authButtonColor; }
            set { SetPropertyChanged(ref _authButtonColor, value); }
        }
    }
}
