/*
 * A list cell whose contents come from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace SmartTask.View.Cell
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GroupViewCell : ViewCell{
		public GroupViewCell()
		{
			InitializeComponent();
		}
	}
}
