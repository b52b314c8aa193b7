using Android.Content;
using Android.OS;
using Common.Core;
using Common.Core.Helpers;
using Common.Core.Interfaces;
using Common.CoreDroid.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Common.CoreDroid
{
    /// <summary>
    /// Base of the app's launcher activity: starts Xamarin.Forms, registers the platform services
    /// the shared code asks DependencyService for, loads the shared application, and passes it the
    /// configuration links (the activity's intent filters) and the opened notifications.
    /// </summary>
    public abstract class MainActivityBase : FormsAppCompatActivity
    {
        public abstract ApplicationBase CreateApplication();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Forms.Init(this, bundle);

            DependencyService.Register<ISqLite, SqLite>();
            DependencyService.Register<IFileSystemHelper, FileSystemHelper>();
            DependencyService.Register<IUpdateProvider, UpdateProvider>();

            LoadApplication(CreateApplication());

            handleIntent(Intent);
        }

        /// <summary>
        /// A link or a notification opened while the activity is on top (it is SingleTop).
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            handleIntent(intent);
        }

        void handleIntent(Intent intent)
        {
            var application = ApplicationBase.Current;
            if (intent == null || application == null)
                return;

            if (intent.Data != null)
            {
                application.OpenConfigurationLink(intent.Data.ToString());
                return;
            }

            var payload = MainApplicationBase.GetPayload(intent);
            if (payload != null)
                application.ReceivePayload(payload);
        }
    }
}
