/*
 * Holds one account's login, service name and service URL as bindable properties, each stored
 * through SetPropertyChanged from BaseViewModel. The constructor assigns all three through their
 * setters, so creating the object takes the same path as editing it later.
 */
using Common.Core.ViewModel;
using SmartTask.Model;
using Xamarin.Forms;

namespace SmartTask.ViewModel
{
	public class AccountViewModel : AccountBaseViewModel
	{
		string _login;
		string _serviceName;
		string _serviceUrl;

		public AccountViewModel(string login, string serviceName, string serviceUrl)
		{
			Login = login;
			ServiceName = serviceName;
			ServiceUrl = serviceUrl;
		}

		public string Login
		{
			get { return _login; }
			set { SetPropertyChanged(ref _login, value); }
		}
		public string ServiceName
		{
			get { return _serviceName; }
			set { SetPropertyChanged(ref _serviceName, value); }
		}
		public string ServiceUrl
		{
			get { return _serviceUrl; }
			set { SetPropertyChanged(ref _serviceUrl, value); }
		}
	}
}
