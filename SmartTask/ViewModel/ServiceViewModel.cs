/*
 * Holds a login, service name and service URL as bindable properties. It has the same shape as
 * AccountViewModel but derives directly from BaseViewModel, and its constructor sets all three
 * through their setters.
 */
using Common.Core.ViewModel;
using SmartTask.Model;
using Xamarin.Forms;

namespace SmartTask.ViewModel
{
	public class ServiceViewModel : BaseViewModel
	{
		string _login;
		string _serviceName;
		string _serviceUrl;

		public ServiceViewModel(string login, string serviceName, string serviceUrl)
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
