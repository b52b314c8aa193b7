using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.WebService;
using OAuthStandIn;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace Common.Core.ViewModel
{
    /// <summary>
    /// The sign-in form: login and password against Url, and the other ways to sign in (a
    /// temporary password by SMS or e-mail, Google, Facebook, a QR code) that the app allows.
    /// After each successful sign-in the application sends "AuthenticationComplete"; a plain
    /// sign-in then goes to the main page, while an added account is left to the page.
    /// </summary>
    public class AuthenticationViewModel : BaseViewModel
    {
        private const double LogoHeight = 130;

        private string _url;
        private string _logoImage;
        private string _userLogin;
        private string _password;
        private string _authenticationStatus;
        private bool _isRememberUser;
        private bool _isAccountAdding;
        private bool _isKeyboardVisible;
        private DeviceOrientation _orientation;
        private ICommand _forgotPassword;
        private ICommand _authenticateQr;

        /// <summary>
        /// The web-service address to sign in to; the current one unless set.
        /// </summary>
        public virtual string Url
        {
            get { return _url ?? Settings.Url; }
            set { SetPropertyChanged(ref _url, value); }
        }

        public string LogoImage
        {
            get { return _logoImage; }
            set { SetPropertyChanged(ref _logoImage, value); }
        }

        public string UserLogin
        {
            get { return _userLogin; }
            set { SetPropertyChanged(ref _userLogin, value); }
        }

        public string Password
        {
            get { return _password; }
            set { SetPropertyChanged(ref _password, value); }
        }

        /// <summary>
        /// What the form is doing, or why the last attempt failed.
        /// </summary>
        public string AuthenticationStatus
        {
            get { return _authenticationStatus; }
            set { SetPropertyChanged(ref _authenticationStatus, value); }
        }

        /// <summary>
        /// Whether a successful sign-in with login and password keeps the credentials.
        /// </summary>
        public bool IsRememberUser
        {
            get { return _isRememberUser; }
            set { SetPropertyChanged(ref _isRememberUser, value); }
        }

        /// <summary>
        /// True when the form adds an account for another address; the page then closes itself
        /// after the sign-in, and the other ways to sign in (which use the current address) are hidden.
        /// </summary>
        public bool IsAccountAdding
        {
            get { return _isAccountAdding; }
            set
            {
                if (SetPropertyChanged(ref _isAccountAdding, value))
                    OnPropertyChanged(nameof(AlternativeAuthVisible));
            }
        }

        public bool IsKeyboardVisible
        {
            get { return _isKeyboardVisible; }
            set
            {
                if (SetPropertyChanged(ref _isKeyboardVisible, value))
                    layoutChanged();
            }
        }

        public DeviceOrientation Orientation
        {
            get { return _orientation; }
            set
            {
                if (SetPropertyChanged(ref _orientation, value))
                    layoutChanged();
            }
        }

        /// <summary>
        /// The form is centred, and moves to the top while the keyboard is shown.
        /// </summary>
        public LayoutOptions VerticalAlignment
        {
            get { return IsKeyboardVisible ? LayoutOptions.Start : LayoutOptions.Center; }
        }

        /// <summary>
        /// The logo is hidden while the keyboard is shown in landscape, where there is no room for it.
        /// </summary>
        public GridLength LogoImageHeight
        {
            get { return new GridLength(IsKeyboardVisible && Orientation == DeviceOrientation.Landscape ? 0 : LogoHeight); }
        }

        public GridLength ForgotPasswordHeight
        {
            get { return GridLength.Auto; }
        }

        public Color AuthButtonColor
        {
            get { return ApplicationBase.Current?.MainAppColor ?? Color.Default; }
        }

        public bool AlternativeAuthVisible
        {
            get { return !IsAccountAdding; }
        }

        public GridLength SmsAuthWidth
        {
            get { return authWidth(ApplicationBase.Current?.AllowSmsAuth == true); }
        }

        public GridLength EmailAuthWidth
        {
            get { return authWidth(ApplicationBase.Current?.AllowEmailAuth == true); }
        }

        public GridLength GoogleAuthWidth
        {
            get { return authWidth(ApplicationBase.Current?.AllowGoogleAuth == true); }
        }

        public GridLength FacebookAuthWidth
        {
            get { return authWidth(ApplicationBase.Current?.AllowFacebookAuth == true); }
        }

        public GridLength QrAuthWidth
        {
            get { return authWidth(true); }
        }

        /// <summary>
        /// Asks for the login, asks the server to send the password recovery and tells the user.
        /// </summary>
        public ICommand ForgotPassword
        {
            get { return _forgotPassword ?? (_forgotPassword = new Command(async () => await forgotPassword())); }
        }

        /// <summary>
        /// Opens the scanner and signs in with the scanned token.
        /// </summary>
        public ICommand AuthenticateQr
        {
            get { return _authenticateQr ?? (_authenticateQr = new Command(async () => await authenticateQr())); }
        }

        /// <summary>
        /// Signs in with UserLogin and Password. An empty field or a refused sign-in returns false
        /// and AuthenticationStatus says why.
        /// </summary>
        public async Task<bool> AttemptToAuthenticate()
        {
            if (IsBusy)
                return false;

            if (string.IsNullOrWhiteSpace(UserLogin) || string.IsNullOrEmpty(Password))
            {
                fail("Enter the login and the password");
                return false;
            }

            var success = await signIn(() => LoginHelper.Login(UserLogin.Trim(), Password, IsRememberUser, Url));
            if (!success)
            {
                fail("Wrong login or password, or the server is not reachable");
                return false;
            }

            completeSignIn();
            return true;
        }

        /// <summary>
        /// Signs in again with the account saved for Url, unless the user is signed in already.
        /// The caller goes to the main page.
        /// </summary>
        public async Task TryLoginFromCurrentSessionOrSecureStorage()
        {
            if (Settings.IsAutenticated)
                return;

            var account = Settings.Utility.FindAccountForService(Url);
            if (account == null)
                return;

            UserLogin = account.Login;
            var success = await signIn(() => LoginHelper.Login(account.Login, account.Password, true, account.ServerUrl ?? Url));
            AuthenticationStatus = null;

            if (success)
                ApplicationBase.Current.CompleteAuthentication(false);
        }

        /// <summary>
        /// Signs in through Google (3) or Facebook (4).
        /// </summary>
        public async Task LoginByOAuth2(int provider)
        {
            if (IsBusy)
                return;

            var token = await OAuthSignIn.SignInAsync(provider);
            if (string.IsNullOrEmpty(token))
                return;

            if (await signIn(() => LoginHelper.LoginByOAuth(provider, token)))
                completeSignIn();
            else
                fail("The account is not known to the server");
        }

        private async Task authenticateQr()
        {
            var navigation = pageOnTop()?.Navigation;
            if (IsBusy || navigation == null)
                return;

            var scanPage = new ZXingScannerPage();
            scanPage.OnScanResult += (result) =>
            {
                scanPage.IsScanning = false;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await navigation.PopAsync();

                    if (string.IsNullOrWhiteSpace(result?.Text))
                        return;

                    if (await signIn(() => LoginHelper.LoginByToken(result.Text.Trim())))
                        completeSignIn();
                    else
                        fail("The QR code was not accepted");
                });
            };

            await navigation.PushAsync(scanPage);
        }

        private async Task forgotPassword()
        {
            var page = pageOnTop();
            if (IsBusy || page == null)
                return;

            var login = await page.DisplayPromptAsync("Password recovery", "Login:", initialValue: UserLogin ?? string.Empty);
            if (string.IsNullOrWhiteSpace(login))
                return;

            bool sent;
            IsBusy = true;
            AuthenticationStatus = "Sending...";
            try
            {
                sent = await LoginHelper.RecoverPassword(login.Trim());
            }
            finally
            {
                IsBusy = false;
            }

            AuthenticationStatus = sent ? null : "The password could not be recovered";
            await page.DisplayAlert("Password recovery",
                sent ? "The recovery message has been sent." : "The password could not be recovered for this login.", "OK");
        }

        /// <summary>
        /// Runs one sign-in call while busy; a second one while busy is refused.
        /// </summary>
        private async Task<bool> signIn(Func<Task<bool>> login)
        {
            if (IsBusy)
                return false;

            IsBusy = true;
            AuthenticationStatus = "Signing in...";
            try
            {
                return await login();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void completeSignIn()
        {
            AuthenticationStatus = null;
            Password = null;
            ApplicationBase.Current.CompleteAuthentication(!IsAccountAdding);
        }

        /// <summary>
        /// The status label shows only while busy, so the reason is also given as a toast.
        /// </summary>
        private void fail(string reason)
        {
            AuthenticationStatus = reason;
            UserDialogs.Instance.Toast(reason);
        }

        private void layoutChanged()
        {
            OnPropertyChanged(nameof(VerticalAlignment));
            OnPropertyChanged(nameof(LogoImageHeight));
        }

        private static GridLength authWidth(bool allowed)
        {
            return allowed ? GridLength.Star : new GridLength(0);
        }

        /// <summary>
        /// The page the user sees: the last modal page or the main page, down through navigation pages.
        /// </summary>
        private static Page pageOnTop()
        {
            var page = Application.Current?.MainPage;
            if (page == null)
                return null;

            page = page.Navigation.ModalStack.LastOrDefault() ?? page;
            while (page is NavigationPage navigationPage && navigationPage.CurrentPage != null)
            {
                page = navigationPage.CurrentPage;
            }

            return page;
        }
    }
}
