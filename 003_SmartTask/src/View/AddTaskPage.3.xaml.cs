using System.IO;
using Acr.UserDialogs;
using Common.Core;
using Common.Core.Controls;
using Common.Core.ViewModel;
using FFImageLoading.Forms;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Permissions.Abstractions;
using PCLStorage;
using SmartTask.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using File = Plugin.FilePicker.Abstractions.FileData;

namespace SmartTask.View
{
    /// <summary>
    /// XAML cannot name a generic base type, so this non-generic subclass stands between the page
    /// and BaseContentPage&lt;AddTaskPageViewModel&gt;.
    /// </summary>
    public class AddTaskPageXaml : BaseContentPage<AddTaskPageViewModel>
    {
    }

    [XamlFilePath("D:\\xf\\IxmeVo-MobileApps.Xamarin\\SmartTask\\View\\AddTaskPage.xaml")]
    public partial class AddTaskPage : AddTaskPageXaml
    {
        private void __InitComponentRuntime()
        {
            // This must run before the FindByName lookups, because the named elements exist only
            // after the XAML is loaded.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::SmartTask.View.AddTaskPage));
            // The strings must match the x:Name values in the XAML exactly; a mismatch leaves the
            // field null.
            attachmentsLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "attachmentsLayout");
            descriptionEditor = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Common.Core.Controls.ExpandableEditor>(this, "descriptionEditor");
        }
    }
}
