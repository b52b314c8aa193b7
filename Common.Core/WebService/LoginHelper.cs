using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Core.Helpers;
using Common.Core.Model;

namespace Common.Core.WebService
{
    /// <summary>
    /// Signs in to the web service and out of it. A successful sign-in makes its service URL,
    /// login, user name and session the current ones; telling the application about it is the
    /// caller's job.
    /// </summary>
    public static class LoginHelper
    {
        /// <summary>
        /// Signs in with a login and password. With remember on, the account is saved for the
        /// service (Settings.Utility) and RememberMe is set; with it off (e.g. switching to an
        /// account saved before), both stay as they are.
        /// </summary>
        public static async Task<bool> Login(string login, string password, bool remember, string serverUrl)
        {
            var reply = await WebServiceHelper.Execute<LoginReply>(serverUrl, null, "LOGIN", new { LOGIN = login, PASSWORD = password });
            if (!complete(reply, login, serverUrl))
                return false;

            if (remember)
            {
                Settings.RememberMe = true;
                Settings.Utility.SaveAccount(new Settings.Account { Login = login, Password = password, ServerUrl = serverUrl });
            }
            return true;
        }

        /// <summary>
        /// Signs in to the current service with a token (the text of a sign-in QR code).
        /// </summary>
        public static async Task<bool> LoginByToken(string token)
        {
            var url = Settings.Url;
            var reply = await WebServiceHelper.Execute<LoginReply>(url, null, "LOGINBYTOKEN", new { TOKEN = token });
            return complete(reply, await loginOf(reply, url), url);
        }

        /// <summary>
        /// Signs in to the current service with the token of a sign-in provider (3 Google,
        /// 4 Facebook).
        /// </summary>
        public static async Task<bool> LoginByOAuth(int provider, string token)
        {
            var url = Settings.Url;
            var reply = await WebServiceHelper.Execute<LoginReply>(url, null, "LOGINOAUTH", new { PROVIDER = provider, TOKEN = token });
            return complete(reply, await loginOf(reply, url), url);
        }

        /// <summary>
        /// Asks the current service to send a one-time password to the user by SMS or e-mail.
        /// </summary>
        public static async Task<bool> SendTemporaryPassword(string login, bool isSms)
        {
            var reply = await WebServiceHelper.Execute(Settings.Url, null, "SENDTEMPPASSWORD", new { LOGIN = login, TYPE = isSms ? "SMS" : "EMAIL" }, default);
            return reply == "true";
        }

        /// <summary>
        /// Asks the current service to send the user a password-recovery message.
        /// </summary>
        public static async Task<bool> RecoverPassword(string login)
        {
            var reply = await WebServiceHelper.Execute(Settings.Url, null, "RECOVERPASSWORD", new { LOGIN = login }, default);
            return reply == "true";
        }

        /// <summary>
        /// Ends the session and forgets the account saved for the current service, so the next
        /// start does not sign in again by itself.
        /// </summary>
        public static void Logout()
        {
            // The session is handed over before it is cleared; the reply is not waited for.
            _ = WebServiceHelper.Execute(Settings.Url, Settings.Session, "LOGOUT", new { }, default);

            Settings.Session = null;
            Settings.IsAutenticated = false;
            Settings.Utility.DeleteAccount(Settings.Url);
            ApplicationBase.Current?.CompleteLogout();
        }

        private static bool complete(LoginReply reply, string login, string serverUrl)
        {
            if (string.IsNullOrEmpty(reply?.Session) || string.IsNullOrEmpty(login))
                return false;

            // Another user or service: the app looks the user id up anew by the login.
            if (login != Settings.UserLogin || serverUrl != Settings.Url)
                Settings.UserId = null;

            Settings.Url = serverUrl;
            Settings.UserLogin = login;
            Settings.UserName = reply.UserName;
            Settings.Session = reply.Session;
            Settings.IsAutenticated = true;
            return true;
        }

        /// <summary>
        /// A token names no login, so the signed-in user's login is looked up by the user id.
        /// </summary>
        private static async Task<string> loginOf(LoginReply reply, string serverUrl)
        {
            if (string.IsNullOrEmpty(reply?.Session))
                return null;

            var contacts = await WebServiceHelper.Execute<List<Contact>>(serverUrl, reply.Session, "GETCONTACTS", new { USERIDS = new[] { reply.UserId } });
            return contacts != null && contacts.Count > 0 ? contacts[0].Login : null;
        }

        private class LoginReply
        {
            public string Session { get; set; }

            public string UserId { get; set; }

            public string UserName { get; set; }
        }
    }
}
