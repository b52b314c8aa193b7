/*
 * A list cell whose whole layout comes from its XAML markup, loaded in the constructor.
 */
using Xamarin.Forms;

namespace SmartTask.View.Cell
{
    public partial class NoItemsViewCell : ViewCell
    {
        public NoItemsViewCell()
        {
            InitializeComponent();
        }
    }
}
