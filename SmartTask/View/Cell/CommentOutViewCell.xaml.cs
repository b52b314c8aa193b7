using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace SmartTask.View.Cell
{
  

    public partial class CommentOutViewCell : ViewCell
    {
        public CommentOutViewCell()
        {
            InitializeComponent();
            // Обнуляем жесты, т.к. в родительской ячейке жесты имеют большую пропорцию
            this.View.GestureRecognizers.Clear();
            // An empty tap recognizer with no handler catches taps, so tapping the row does
            // nothing.
            this.View.GestureRecognizers.Add(new TapGestureRecognizer());
        }

        protected override void OnAppearing()
        {
        }

    }
}
