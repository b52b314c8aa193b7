/*
 * Xamarin.Forms list cell whose layout is defined in compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartTask.View.Cell
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TaskViewCell : ViewCell
	{
		public TaskViewCell()
		{
			InitializeComponent();
		}
	}
}
