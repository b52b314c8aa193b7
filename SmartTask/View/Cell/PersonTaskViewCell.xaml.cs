/*
 * Code-behind for a Xamarin.Forms list cell whose layout is defined in XAML.
 */
namespace SmartTask.View.Cell
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class PersonTaskViewCell : ViewCell
    {

        public PersonTaskViewCell()
        {
            // Loads the XAML-declared layout; without it the cell shows nothing.
            InitializeComponent();
        }
    }
}
