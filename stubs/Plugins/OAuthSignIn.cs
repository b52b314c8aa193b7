// Stand-in for the Google and Facebook sign-in services (not rebuilt here): instead of the
// provider's sign-in screen the user gives the account's e-mail through DisplayPromptAsync on
// the page on top; the token is "<provider>:<email>", which the local server resolves by e-mail.
using System.Threading.Tasks;
using PluginStandIns;
using Xamarin.Forms;

namespace OAuthStandIn
{
    public static class OAuthSignIn
    {
        /// <summary>
        /// The token for the provider (3 Google, 4 Facebook), or null when the user cancels.
        /// </summary>
        public static async Task<string> SignInAsync(int provider)
        {
            var name = provider == 3 ? "Google" : provider == 4 ? "Facebook" : "Provider " + provider;
            string email = null;
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                var page = PageOnTop.Get();
                if (page != null)
                    email = await page.DisplayPromptAsync(name, "Account e-mail:", keyboard: Keyboard.Email);
            });

            return string.IsNullOrWhiteSpace(email) ? null : provider + ":" + email.Trim();
        }
    }
}
