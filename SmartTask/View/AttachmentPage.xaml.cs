/*
 * Shows one task attachment on a page without a navigation bar. The two-argument constructor
 * passes the task id and attachment to the view model, loading then opens the attachment behind a
 * loading message, and a back tap pops the page.
 */
using Plugin.Permissions;
using SmartTask.Tools;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LocalDatabase = SmartTask.Helpers.LocalDatabase;
using Common.Core.Helpers;
using Common.Core.ViewModel;
using SmartTask.ViewModel;

namespace SmartTask.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentPage : AttachmentPageXaml
    {
        public AttachmentPage()
        {
            InitializeComponent ();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the layout exists before the attachment is
        /// filled in.
        /// </summary>
        public AttachmentPage(int taskId, AttachmentViewModel attachment) : this()
        {
            ViewModel.FillAttachment(taskId, attachment);
        }

        protected override async void OnLoaded()
        {
            base.OnLoaded();

			LogHelper.WriteToLog("OpenAttachment", "Start");
	        // Awaited, so "Opened" is logged only after opening finishes.
	        await Common.Core.Helpers.Extensions.ExecuteWithLoading(ViewModel.OpenAttachment(), Properties.Resources.AttachmentLoading);
			LogHelper.WriteToLog("OpenAttachment", "Opened");
        }

        private async void onBackTapped(object sender, System.EventArgs e)
        {
            await this.Navigation.PopAsync();
        }
    }

    public class AttachmentPageXaml: BaseContentPage<AttachmentPageViewModel>
    {

    }
}
