/*
 * Placeholder row that shows a message, such as when a group has no attachments, comments or
 * history.
 */
namespace SmartTask.ViewModel
{
    public class NoItemsViewModel : DetailViewModel
    {
        string _text;

        public NoItemsViewModel() {}

        public NoItemsViewModel(string text)
        {
            Text = text;
        }

        public string Text
        {
            get { return _text; }
            set { SetPropertyChanged(ref _text, value); }
        }
    }
}
