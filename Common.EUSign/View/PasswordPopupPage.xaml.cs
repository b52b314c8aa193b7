/*
 * Popup that asks for a key password and optionally a Remember choice, reporting the answer
 * through the PasswordSet event. OK reports the entered text and switch state; Cancel, the back
 * button and a background tap report IsSet false. Each path first pops the popup and raises the
 * event about half a second later, so the listener resumes only after the popup is gone.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;

namespace Common.EUSign.View
{
    public partial class PasswordPopupPage : PopupPage
    {
        /// <summary>
        /// Raised when the password popup is closed
        /// </summary>
        public event EventHandler<PasswordSetEventArgs> PasswordSet;

        public PasswordPopupPage()
        {
            InitializeComponent();
            BackgroundClicked += onClose;
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML controls exist before their
        /// visibility is set.
        /// </summary>
        public PasswordPopupPage(bool showRemember) : this()
        {
            rememberSwitch.IsVisible = showRemember;
            rememberLabel.IsVisible = showRemember;
        }

        protected override bool OnBackButtonPressed()
        {
            onPasswordSet();
            return base.OnBackButtonPressed();
        }

        public void onOkTapped(object sender, EventArgs e)
        {
            onPasswordSet(true, passwordEntry.Text, rememberSwitch.IsToggled);
        }

        protected void onCancelTapped(object sender, EventArgs e)
        {
            onPasswordSet();
        }

        private void onClose(object sender, EventArgs e)
        {
            onPasswordSet();
        }

        /// <summary>
        /// Closes the popup and raises PasswordSet with the entered values
        /// </summary>
        private async void onPasswordSet(bool isSet = false, string password = null, bool remember = false)
        {
            // Being async void, this cannot be awaited; PasswordSet is the only signal that the
            // popup has closed.
            await Navigation.PopPopupAsync();
            await Task.Delay(500);
            PasswordSet?.Invoke(this,
                new PasswordSetEventArgs
                {
                    IsSet = isSet,
                    Password = password,
                    Remember = remember
                });
        }
    }

    /// <summary>
    /// Class to send the entry password from popup page
    /// </summary>
    public class PasswordSetEventArgs : EventArgs
    {
        public PasswordSetEventArgs()
        {
        }

        public PasswordSetEventArgs(bool isSet, string password, bool remember)
        {
            IsSet = isSet;
            Password = password;
            Remember = remember;
        }

        public bool IsSet { get; set; }

        public string Password { get; set; }

        public bool Remember { get; set; }
    }
}
