/*
 * Gives the tasks page a non-generic base class that fixes its view model type to
 * TasksPageViewModel; its constructor does nothing.
 */
using Xamarin.Forms;
using Acr.UserDialogs;
using Common.Core;
using Common.Core.Controls;
using Common.Core.Helpers;
using Common.Core.ViewModel;
using Common.Core.ViewModel.UrlSettingsViewModel;
using SmartTask.Properties;
using SmartTask.Tools;
using SmartTask.View.Cell;
using SmartTask.ViewModel;
using SmartTask.ViewModel.Customizations;

namespace SmartTask.View
{
	public class TasksPageXaml : BaseContentPage<TasksPageViewModel>
	{
		public TasksPageXaml()
		{
		}
	}
}
