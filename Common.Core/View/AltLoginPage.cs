using System;
using Common.Core.ViewModel;
using Common.Core.WebService;
using Xamarin.Forms;

namespace Common.Core.View
{
    /// <summary>
    /// Sign-in with a temporary password: the server sends it by SMS or e-mail to the user of the
    /// login, and the user signs in with it. The password is not remembered.
    /// </summary>
    public class AltLoginPage : BaseContentPage<AuthenticationViewModel>
    {
        private readonly bool _isSms;
        private readonly StackLayout _passwordLayout;

        public AltLoginPage(bool isSms)
        {
            _isSms = isSms;
            Title = isSms ? "Sign in by SMS" : "Sign in by e-mail";

            var loginEntry = new Entry { Placeholder = "Login", Keyboard = Keyboard.Email };
            loginEntry.SetBinding(Entry.TextProperty, nameof(AuthenticationViewModel.UserLogin));
            loginEntry.SetBinding(IsEnabledProperty, nameof(BaseViewModel.IsNotBusy));

            var sendButton = new Button { Text = "Send password" };
            sendButton.SetBinding(IsEnabledProperty, nameof(BaseViewModel.IsNotBusy));
            sendButton.Clicked += onSendClicked;

            var passwordEntry = new Entry { Placeholder = "Temporary password", IsPassword = true };
            passwordEntry.SetBinding(Entry.TextProperty, nameof(AuthenticationViewModel.Password));

            var signInButton = new Button { Text = "Sign in" };
            signInButton.SetBinding(IsEnabledProperty, nameof(BaseViewModel.IsNotBusy));
            signInButton.Clicked += onSignInClicked;

            _passwordLayout = new StackLayout { IsVisible = false, Children = { passwordEntry, signInButton } };

            var statusLabel = new Label { HorizontalOptions = LayoutOptions.Center };
            statusLabel.SetBinding(Label.TextProperty, nameof(AuthenticationViewModel.AuthenticationStatus));

            var busyIndicator = new ActivityIndicator();
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(BaseViewModel.IsBusy));
            busyIndicator.SetBinding(IsVisibleProperty, nameof(BaseViewModel.IsBusy));

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(20, 10),
                    Spacing = 15,
                    Children = { loginEntry, sendButton, _passwordLayout, busyIndicator, statusLabel }
                }
            };
        }

        /// <summary>
        /// Asks the server to send a temporary password to the user of the login.
        /// </summary>
        private async void onSendClicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ViewModel.UserLogin))
            {
                ViewModel.AuthenticationStatus = "Enter the login";
                return;
            }

            bool sent;
            ViewModel.IsBusy = true;
            ViewModel.AuthenticationStatus = "Sending...";
            try
            {
                sent = await LoginHelper.SendTemporaryPassword(ViewModel.UserLogin.Trim(), _isSms);
            }
            finally
            {
                ViewModel.IsBusy = false;
            }

            _passwordLayout.IsVisible |= sent;
            ViewModel.AuthenticationStatus = sent
                ? (_isSms ? "A temporary password has been sent by SMS" : "A temporary password has been sent by e-mail")
                : "The password could not be sent";
        }

        /// <summary>
        /// Signs in with the temporary password; the application then shows the main page and
        /// this page leaves the login stack.
        /// </summary>
        private async void onSignInClicked(object sender, EventArgs e)
        {
            if (await ViewModel.AttemptToAuthenticate())
            {
                await Navigation.PopAsync();
            }
        }
    }
}
