/*
 * Discussion row that carries the command used to post a new comment.
 */
using System.Windows.Input;
using Common.Core.ViewModel;

namespace SmartTask.ViewModel
{
    public class AddCommentViewModel : DetailViewModel
    {
        public ICommand AddCommentCommand { get; set; }

        public AddCommentViewModel()
        {
        }
    }
}
