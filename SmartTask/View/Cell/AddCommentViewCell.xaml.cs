/*
 * A list cell that passes the typed comment to the bound view model's add command, then clears and
 * unfocuses the entry.
 */
namespace SmartTask.View.Cell
{
	using SmartTask.ViewModel;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddCommentViewCell : ViewCell
	{
		public AddCommentViewCell()
		{
			InitializeComponent();
		}

		void onSendMessageTapped(object sender, System.EventArgs e)
		{
			// The tap sender must be a StackLayout bound to an AddCommentViewModel.
			var viewModel = (AddCommentViewModel) (sender as StackLayout).BindingContext;
			viewModel.AddCommentCommand.Execute(this.messageEntry.Text);
			this.messageEntry.Text = string.Empty;
			this.messageEntry.Unfocus();
		}
	}
}
