using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common.Core.ViewModel;
using SmartTask.ViewModel;
using Acr.UserDialogs;
using SmartTask.Properties;
using SmartTask.Tools;
using SmartTask.Model;
using Plugin.Connectivity;
using SmartTask.Helpers;
using Common.Core;


using View = Xamarin.Forms.View;
using SmartTask.ViewModel.Customizations;

namespace SmartTask.View
{
    /// <summary>
    /// Login page bound to an AuthenticationViewModel; the page adds nothing beyond the base class.
    /// </summary>
    public class LoginPageXaml : Common.Core.ViewModel.BaseContentPage<AuthenticationViewModel>
    {
        public LoginPageXaml(AuthenticationViewModel viewModel) : base(viewModel)
        {
        }
    }
}
