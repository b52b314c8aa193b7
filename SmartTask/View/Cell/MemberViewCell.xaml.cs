/*
 * A Xamarin.Forms list cell whose layout is defined in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartTask.View.Cell
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MemberViewCell : ViewCell
	{
		public MemberViewCell ()
		{
			// Builds the cell's views from that compiled XAML.
			InitializeComponent ();
		}
	}
}
