/*
 * Read-only display model for one task comment, built from a Comment record and shown as a row of
 * the discussion group. The constructor copies the comment's fields and marks whether the
 * signed-in user wrote it. It then looks up the author's photo in the local contact store,
 * blocking until that lookup finishes.
 */
using Common.Core.Helpers;
using SmartTask.Helpers;
using SmartTask.Model;
using Xamarin.Forms;

namespace SmartTask.ViewModel
{
    public class CommentViewModel : DetailViewModel
    {
        string _userId;

        public string UserId
        {
            get { return _userId; }
            set { SetPropertyChanged(ref _userId, value); }
        }

        string _userName;

        public string UserName
        {
            get { return _userName; }
            set { SetPropertyChanged(ref _userName, value); }
        }

        string _userPhoto;

        public string UserPhoto
        {
            // A null or empty photo falls back to the silhouette image.
            get { return string.IsNullOrEmpty(_userPhoto) ? "siluet.png" : _userPhoto; }
            set { SetPropertyChanged(ref _userPhoto, value); }
        }

        string _date;

        public string Date
        {
            get { return _date; }
            set { SetPropertyChanged(ref _date, value); }
        }

        string _message;

        public string Message
        {
            get { return _message; }
            set { SetPropertyChanged(ref _message, value); }
        }

        bool _isMy;

        public bool IsMy
        {
            get { return _isMy; }
            set { SetPropertyChanged(ref _isMy, value); }
        }

        public Color BackgroundColor => Color.FromHex("#EFEFEF");

        public CommentViewModel() { }

        public CommentViewModel(Comment comment)
        {
            UserId = comment.UserId;
            UserName = comment.UserName;
            // Formats as day.month.two-digit-year hour:minute; an unset date gives an empty
            // string.
            Date = comment.Date != System.DateTime.MinValue ? comment.Date.ToString("dd.MM.yy HH:mm") : string.Empty;
            Message = comment.Message;
            // Only the comment's id is upper-cased before it is compared with the stored user id.
            IsMy = comment.UserId.ToUpper() == Common.Core.Helpers.Settings.UserId;

            var contact = AsyncHelpers.RunSync(() => LocalDatabase.Instance.GetContactAsync(comment.UserId));
            // No saved contact, or a contact without a photo name, gives the silhouette.
            UserPhoto = string.IsNullOrEmpty(contact?.PhotoName) ? "siluet.png" : AsyncHelpers.RunSync(() => ContactHelper.GetPhotoPath(contact));
        }
    }
}
