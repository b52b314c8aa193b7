using System.Collections.Generic;
using System.Linq;
using Common.Core.ViewModel.UrlSettingsViewModel;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Common.Core.Helpers
{
    /// <summary>
    /// Settings shared by every application on Common.Core. Each value is kept in the platform
    /// settings store, so it survives a restart; an application adds its own values in a subclass
    /// through AppSettings.
    /// </summary>
    public class Settings
    {
        private const string _urlKey = "URL";
        private const string _urlsKey = "URLS";
        private const string _userLoginKey = "USERLOGIN";
        private const string _userIdKey = "USERID";
        private const string _userNameKey = "USERNAME";
        private const string _sessionKey = "SESSION";
        private const string _rememberMeKey = "REMEMBERME";
        private const string _isAutenticatedKey = "ISAUTENTICATED";
        private const string _isLoggingEnabledKey = "ISLOGGINGENABLED";
        private const string _soundKey = "SOUND";
        private const string _cultureKey = "CULTURE";
        private const string _signalAboutNotificationsKey = "SIGNALABOUTNOTIFICATIONS";
        private const string _accountsKey = "ACCOUNTS";

        protected static ISettings AppSettings
        {
            get { return CrossSettings.Current; }
        }

        /// <summary>
        /// The full web-service URL in use; the application's default URL until one is chosen.
        /// </summary>
        public static string Url
        {
            get { return AppSettings.GetValueOrDefault(_urlKey, ApplicationBase.Current?.DefaultUrl); }
            set { AppSettings.AddOrUpdateValue(_urlKey, value); }
        }

        private static IList<WebServiceURLViewModel> _urls;

        /// <summary>
        /// The saved service addresses. The list is read from the store once and the same
        /// instances are returned afterwards, so an edited item is written back by assigning the
        /// list again.
        /// </summary>
        public static IList<WebServiceURLViewModel> Urls
        {
            get
            {
                if (_urls == null)
                {
                    var json = AppSettings.GetValueOrDefault(_urlsKey, string.Empty);
                    _urls = string.IsNullOrWhiteSpace(json)
                        ? new List<WebServiceURLViewModel>()
                        : JsonConvert.DeserializeObject<List<WebServiceURLViewModel>>(json);
                }
                return _urls;
            }
            set
            {
                _urls = value;
                AppSettings.AddOrUpdateValue(_urlsKey, JsonConvert.SerializeObject(value));
            }
        }

        /// <summary>
        /// The login the user signed in with.
        /// </summary>
        public static string UserLogin
        {
            get { return AppSettings.GetValueOrDefault(_userLoginKey, null); }
            set { AppSettings.AddOrUpdateValue(_userLoginKey, value); }
        }

        /// <summary>
        /// The server's id of the signed-in user; null until the application looks it up.
        /// </summary>
        public static string UserId
        {
            get { return AppSettings.GetValueOrDefault(_userIdKey, null); }
            set { AppSettings.AddOrUpdateValue(_userIdKey, value); }
        }

        public static string UserName
        {
            get { return AppSettings.GetValueOrDefault(_userNameKey, null); }
            set { AppSettings.AddOrUpdateValue(_userNameKey, value); }
        }

        /// <summary>
        /// The session the server gave at sign-in; every web-service call is made in it.
        /// </summary>
        public static string Session
        {
            get { return AppSettings.GetValueOrDefault(_sessionKey, null); }
            set { AppSettings.AddOrUpdateValue(_sessionKey, value); }
        }

        public static bool RememberMe
        {
            get { return AppSettings.GetValueOrDefault(_rememberMeKey, false); }
            set { AppSettings.AddOrUpdateValue(_rememberMeKey, value); }
        }

        public static bool IsAutenticated
        {
            get { return AppSettings.GetValueOrDefault(_isAutenticatedKey, false); }
            set { AppSettings.AddOrUpdateValue(_isAutenticatedKey, value); }
        }

        /// <summary>
        /// LogHelper writes to the log only while this is on.
        /// </summary>
        public static bool IsLoggingEnabled
        {
            get { return AppSettings.GetValueOrDefault(_isLoggingEnabledKey, false); }
            set { AppSettings.AddOrUpdateValue(_isLoggingEnabledKey, value); }
        }

        public static bool Sound
        {
            get { return AppSettings.GetValueOrDefault(_soundKey, false); }
            set { AppSettings.AddOrUpdateValue(_soundKey, value); }
        }

        public static string Culture
        {
            get { return AppSettings.GetValueOrDefault(_cultureKey, ApplicationBase.Current?.DefaultCulture); }
            set { AppSettings.AddOrUpdateValue(_cultureKey, value); }
        }

        /// <summary>
        /// Whether the device is signed up for push notifications.
        /// </summary>
        public static bool SignalAboutNotifications
        {
            get { return AppSettings.GetValueOrDefault(_signalAboutNotificationsKey, false); }
            set { AppSettings.AddOrUpdateValue(_signalAboutNotificationsKey, value); }
        }

        /// <summary>
        /// Credentials saved for a service.
        /// </summary>
        public class Account
        {
            public string Login { get; set; }

            public string Password { get; set; }

            public string ServerUrl { get; set; }
        }

        /// <summary>
        /// The saved accounts, one per service URL.
        /// </summary>
        public static class Utility
        {
            /// <summary>
            /// The account saved for the service, or null.
            /// </summary>
            public static Account FindAccountForService(string serviceUrl)
            {
                return readAccounts().FirstOrDefault(a => a.ServerUrl == serviceUrl);
            }

            /// <summary>
            /// Saves the account, replacing the one saved for the same service.
            /// </summary>
            public static void SaveAccount(Account account)
            {
                var accounts = readAccounts();
                accounts.RemoveAll(a => a.ServerUrl == account.ServerUrl);
                accounts.Add(account);
                AppSettings.AddOrUpdateValue(_accountsKey, JsonConvert.SerializeObject(accounts));
            }

            public static void DeleteAccount(string serviceUrl)
            {
                var accounts = readAccounts();
                if (accounts.RemoveAll(a => a.ServerUrl == serviceUrl) > 0)
                    AppSettings.AddOrUpdateValue(_accountsKey, JsonConvert.SerializeObject(accounts));
            }

            private static List<Account> readAccounts()
            {
                var json = AppSettings.GetValueOrDefault(_accountsKey, string.Empty);
                return string.IsNullOrWhiteSpace(json)
                    ? new List<Account>()
                    : JsonConvert.DeserializeObject<List<Account>>(json);
            }
        }
    }
}
