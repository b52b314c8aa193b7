/*
 * Code-behind for a list cell whose layout is loaded entirely from its XAML markup.
 */
using Xamarin.Forms;

namespace SmartTask.View.Cell
{
    public partial class AddAccountViewCell : ViewCell
    {
        public AddAccountViewCell()
        {
            InitializeComponent();
        }
    }
}
