/*
 * An empty shared base for the account view models that adds nothing to BaseViewModel.
 */
using Common.Core.ViewModel;

namespace SmartTask.ViewModel
{
	public class AccountBaseViewModel : BaseViewModel
	{
		public AccountBaseViewModel()
		{
		}
	}
}
