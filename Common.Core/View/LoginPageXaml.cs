using Common.Core.ViewModel;

namespace Common.Core.View
{
    /// <summary>
    /// Root type of the app's login page XAML: a page bound to an AuthenticationViewModel (or a
    /// subclass of it).
    /// </summary>
    public class LoginPageXaml : BaseContentPage<AuthenticationViewModel>
    {
        public LoginPageXaml(AuthenticationViewModel viewModel) : base(viewModel)
        {
        }
    }
}
