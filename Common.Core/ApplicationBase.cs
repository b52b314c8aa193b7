using System;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.Core.Tools;
using Common.Core.ViewModel.UrlSettingsViewModel;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace Common.Core
{
    /// <summary>
    /// Base of the shared application. The constructor calls Initialize and then shows the first
    /// page: the main page when a session is still alive, otherwise the registration flow.
    /// The library sends the messages the app listens for, with this application as sender:
    /// "AuthenticationComplete", "UserLogout", "UrlEdit" and "IncomingPayloadReceived".
    /// </summary>
    public abstract class ApplicationBase : Application
    {
        private bool _pushUnsubscribed;

        protected ApplicationBase()
        {
            Initialize();

            // A session kept from the last run counts as a completed sign-in: the app reloads
            // what it needs for the user and the main page is shown.
            if (Settings.IsAutenticated && !string.IsNullOrEmpty(Settings.Session))
            {
                CompleteAuthentication(true);
            }
            else
            {
                StartRegistrationFlow();
            }
        }

        /// <summary>
        /// The running application.
        /// </summary>
        public static new ApplicationBase Current
        {
            get { return Application.Current as ApplicationBase; }
        }

        /// <summary>
        /// Whether the device has a network connection.
        /// </summary>
        public static bool IsNetworkReachable
        {
            get { return CrossConnectivity.Current.IsConnected; }
        }

        public abstract string AppId { get; }

        /// <summary>
        /// The main colour of the app as "#RRGGBB".
        /// </summary>
        public abstract string MainAppColorHex { get; }

        public Color MainAppColor
        {
            get { return Color.FromHex(MainAppColorHex); }
        }

        public virtual bool AllowToChangeUrl
        {
            get { return true; }
        }

        public virtual bool PushNotificationsEnabled
        {
            get { return false; }
        }

        public virtual bool UseNativeHttpClient
        {
            get { return false; }
        }

        public virtual bool AllowSmsAuth
        {
            get { return false; }
        }

        public virtual bool AllowEmailAuth
        {
            get { return false; }
        }

        public virtual bool AllowGoogleAuth
        {
            get { return false; }
        }

        public virtual bool AllowFacebookAuth
        {
            get { return false; }
        }

        public virtual string DefaultCulture
        {
            get { return "en"; }
        }

        /// <summary>
        /// The web-service address used until the user chooses another.
        /// </summary>
        public abstract string DefaultUrl { get; }

        public virtual string AutoConfigUrlPrefix
        {
            get { return null; }
        }

        /// <summary>
        /// The name of the local database file (without extension).
        /// </summary>
        public virtual string DatabaseStorage
        {
            get { return AppId; }
        }

        /// <summary>
        /// The page the registration flow starts with.
        /// </summary>
        public abstract Page LoginPage { get; }

        /// <summary>
        /// True while the platform should show incoming push notifications: push is enabled for
        /// the app and UnsubscribePushNotifications has not run.
        /// </summary>
        public bool IsSubscribedToPushNotifications
        {
            get { return PushNotificationsEnabled && !_pushUnsubscribed; }
        }

        /// <summary>
        /// Registers the app's types; runs first in the constructor, before any page is built.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        public virtual void StartRegistrationFlow()
        {
            MainPage = new NavigationPage(LoginPage);
        }

        public abstract void GotoMainPage();

        /// <summary>
        /// Stops the push notifications of this app; the platform drops incoming ones from now on.
        /// </summary>
        public void UnsubscribePushNotifications()
        {
            _pushUnsubscribed = true;
        }

        /// <summary>
        /// Called after each successful sign-in: sends "AuthenticationComplete" and, unless the
        /// page that signed in navigates itself, shows the main page.
        /// </summary>
        internal void CompleteAuthentication(bool showMainPage)
        {
            MessagingCenter.Send(this, Messages.AuthenticationComplete);

            if (showMainPage)
            {
                GotoMainPage();
            }
        }

        /// <summary>
        /// Called after the user has been signed out: sends "UserLogout".
        /// </summary>
        internal void CompleteLogout()
        {
            MessagingCenter.Send(this, Messages.UserLogout);
        }

        /// <summary>
        /// Opens a configuration link, e.g. "smarttask.2018.syritos://tasks.example.com/ws/webservice.asmx?title=Office":
        /// a scheme ending in "s" stands for https, any other for http; host, port and path give
        /// the address and the optional "title" parameter its title (the host otherwise). Sends
        /// "UrlEdit" with the address on the main thread. False when the link is no absolute URI.
        /// </summary>
        public bool OpenConfigurationLink(string link)
        {
            Uri uri;
            if (!Uri.TryCreate(link, UriKind.Absolute, out uri) || string.IsNullOrEmpty(uri.Host))
                return false;

            var scheme = uri.Scheme.EndsWith("s", StringComparison.OrdinalIgnoreCase) ? "https" : "http";
            var address = scheme + "://" + uri.Authority + uri.AbsolutePath.TrimEnd('/');
            var title = getQueryValue(uri, "title");

            var urlViewModel = new WebServiceURLViewModel
            {
                Title = string.IsNullOrEmpty(title) ? uri.Host : title,
                WebServiceUrl = address
            };

            Device.BeginInvokeOnMainThread(() =>
            {
                MessagingCenter.Send<ApplicationBase, WebServiceURLViewModel>(this, Messages.UrlEdit, urlViewModel);
            });

            return true;
        }

        /// <summary>
        /// Hands the payload of a tapped notification to the app ("IncomingPayloadReceived"), on
        /// the main thread.
        /// </summary>
        public void ReceivePayload(NotificationPayload payload)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                MessagingCenter.Send<ApplicationBase, NotificationPayload>(this, Messages.IncomingPayloadReceived, payload);
            });
        }

        private static string getQueryValue(Uri uri, string name)
        {
            foreach (var pair in uri.Query.TrimStart('?').Split('&'))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                if (parts.Length == 2 && string.Equals(Uri.UnescapeDataString(parts[0]), name, StringComparison.OrdinalIgnoreCase))
                    return Uri.UnescapeDataString(parts[1].Replace('+', ' '));
            }

            return null;
        }
    }
}
