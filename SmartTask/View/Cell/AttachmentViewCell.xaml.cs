using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartTask.View.Cell
{
    /// <summary>
    /// A row of the task's attachments; selecting it opens the attachment, the cross removes it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentViewCell : ViewCell
    {
        public AttachmentViewCell()
        {
            InitializeComponent();
        }
    }
}
