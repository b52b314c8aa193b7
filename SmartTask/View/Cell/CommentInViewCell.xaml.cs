/*
 * Loads this list cell from its XAML, then replaces every gesture recognizer on its view with one
 * tap recognizer that has no handler.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartTask.View.Cell
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentInViewCell : ViewCell
    {
        public CommentInViewCell()
        {
            InitializeComponent();

            // Clearing first leaves the new tap recognizer as the view's only one.
            this.View.GestureRecognizers.Clear();
            this.View.GestureRecognizers.Add(new TapGestureRecognizer());
        }
    }
}
