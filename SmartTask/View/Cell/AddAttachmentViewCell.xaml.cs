using Xamarin.Forms;

namespace SmartTask.View.Cell
{
    /// <summary>
    /// Defines the <see cref="AddAttachmentViewCell" />
    /// </summary>
    public partial class AddAttachmentViewCell : ViewCell
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddAttachmentViewCell"/> class.
        /// </summary>
        public AddAttachmentViewCell()
        {
            // Loads the XAML layout; the x:Static caption is read once here and is not rebound
            // later.
            InitializeComponent();
        }
    }
}
