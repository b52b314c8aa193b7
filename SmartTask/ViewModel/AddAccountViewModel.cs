/*
 * An account view model with only a parameterless constructor and no state of its own.
 */
using Acr.UserDialogs;
using Common.Core.ViewModel;
using Xamarin.Forms;
using Common.Core.WebService;
using Common.Core.Helpers;
using SmartTask.Properties;
using SmartTask.Helpers;

namespace SmartTask.ViewModel
{
	public class AddAccountViewModel : AccountBaseViewModel
	{
		public AddAccountViewModel()
		{
		}
	}
}
