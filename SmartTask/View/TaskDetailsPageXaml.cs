/*
 * Page type tied to TaskDetailsPageViewModel through BaseContentPage's type argument, adding no
 * behavior itself.
 */
using Common.Core.ViewModel;
using SmartTask.ViewModel;
using Xamarin.Forms.Xaml;

namespace SmartTask.View
{
    public class TaskDetailsPageXaml : BaseContentPage<TaskDetailsPageViewModel>
    {
        public TaskDetailsPageXaml()
        {
        }
    }
}
