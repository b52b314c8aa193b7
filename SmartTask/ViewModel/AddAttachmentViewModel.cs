/*
 * An attachment view model that only inherits DetailViewModel and adds no members of its own.
 */
using Acr.UserDialogs;
using Plugin.FilePicker.Abstractions;
using Xamarin.Forms;
using Common.Core.WebService;
using Common.Core.Helpers;
using SmartTask.Properties;
using SmartTask.Helpers;

namespace SmartTask.ViewModel
{
	public class AddAttachmentViewModel : DetailViewModel
	{
		public AddAttachmentViewModel ()
		{
		}
	}
}
