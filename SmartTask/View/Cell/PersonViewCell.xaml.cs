/*
 * Code-behind for a XAML cell that builds its layout from compiled XAML when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartTask.View.Cell
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PersonViewCell
	{
		public PersonViewCell ()
		{
			InitializeComponent ();
		}
	}
}
