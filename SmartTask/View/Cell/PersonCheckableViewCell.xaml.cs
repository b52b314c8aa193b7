/*
 * Code-behind for a Xamarin.Forms list cell whose content is defined in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartTask.View.Cell {
	public partial class PersonCheckableViewCell : ViewCell {
		public PersonCheckableViewCell () {
			// Loads the XAML markup; child views exist only after this call.
			InitializeComponent ();
		}
	}
}
