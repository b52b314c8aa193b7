/*
 * Gives this app its own types for the shared URL settings view models and adds a toolbar title
 * and a command slot to the URL chooser. It also fills the welcome screen with localized texts and
 * the app's main color.
 */
using Common.Core;
using Common.Core.Tools;
using Common.Core.ViewModel;
using System.Windows.Input;
using Resources = SmartTask.Properties.Resources;

namespace SmartTask.ViewModel
{
	public class UrlViewModel : UrlSettingsViewModel.WebServiceURLViewModel
	{
		public UrlViewModel()
		{
		}
	}

	public class UrlChooseViewModel : UrlSettingsViewModel
	{
		private string _toolbarTitle;

		public string ToolbarTitle
		{
			get { return _toolbarTitle; }
			set
			{
				SetPropertyChanged(ref _toolbarTitle, value);
			}
		}

		public ICommand ChangeCurrentUrl { get; set; }

		/// <summary>
		/// Lets code outside the class rerun the base AdjustColoring.
		/// </summary>
		public void RefreshCurrent()
		{
			AdjustColoring();
		}

		public UrlChooseViewModel()
		{
		}
	}

    internal class WelcomeViewModel : Common.Core.ViewModel.WelcomeViewModel
    {
        public WelcomeViewModel()
        {
            Title = Resources.Welcome;
            FirstLabelText = Resources.AppDescription;
            SecondLabelText = Resources.PleaseLogIn;
            AuthButtonText = Resources.EnterCaps;
            AuthButtonColor = ApplicationBase.Current.MainAppColor;
        }
    }
}
