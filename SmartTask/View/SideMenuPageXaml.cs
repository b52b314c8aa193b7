/*
 * Declares the side menu page as a BaseContentPage over SideMenuPageViewModel, with an empty
 * constructor.
 */
using SmartTask.ViewModel;
using Xamarin.Forms;
using Common.Core.ViewModel;
namespace SmartTask.View
{
    public class SideMenuPageXaml : BaseContentPage<SideMenuPageViewModel>
    {
        public SideMenuPageXaml()
        {

        }
    }
}
