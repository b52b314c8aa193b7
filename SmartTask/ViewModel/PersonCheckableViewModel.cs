/*
 * Display model for a person row with a check mark, built from a Contact or a task Participant.
 * Both constructors apply the defaults first and then fill id, name and photo from a contact. A
 * participant without a user id gets only its name. The check image follows IsChecked through its
 * setter.
 */
using Common.Core.Helpers;
using Common.Core.Model;
using Common.Core.ViewModel;
using SmartTask.Helpers;
using SmartTask.Model;

namespace SmartTask.ViewModel
{
    public class PersonCheckableViewModel : BaseViewModel
    {
        string _userId;

        public string UserId
        {
            get { return _userId; }
            set { SetPropertyChanged(ref _userId, value); }
        }

        string _name;

        public string Name
        {
            get { return _name; }
            set { SetPropertyChanged(ref _name, value); }
        }

        string _iconUrl;

        public string IconUrl
        {
            // A null or empty value falls back to the silhouette image.
            get { return string.IsNullOrEmpty(_iconUrl) ? "siluet.png" : _iconUrl; }
            set { SetPropertyChanged(ref _iconUrl, value); }
        }

        bool _isHighlighted;

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set { SetPropertyChanged(ref _isHighlighted, value); }
        }

        bool _hasArrow;

        public bool HasArrow
        {
            get { return _hasArrow; }
            set { SetPropertyChanged(ref _hasArrow, value); }
        }

        bool _isChecked;

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                SetPropertyChanged(ref _isChecked, value);
                // Runs on every set, even when the value is unchanged, so the constructor's
                // default false still sets the empty circle image.
                CheckImage = IsChecked ? "check_mark.png" : "empty_circle.png";
            }
        }

        string _checkImage;

        public string CheckImage
        {
            get { return _checkImage; }
            set { SetPropertyChanged(ref _checkImage, value); }
        }

        public PersonCheckableViewModel()
        {
            IsHighlighted = true;
            HasArrow = true;
            IsChecked = false;
        }

        public PersonCheckableViewModel(Contact contact) : this()
        {
            fillWithContact(contact);
        }

        public PersonCheckableViewModel(Participant participant) : this()
        {
            // Without a user id there is nothing to look up, so only the name is shown, with the
            // fallback icon.
            if (string.IsNullOrEmpty(participant.UserId))
            {
                Name = participant.UserFio;
                return;
            }

            // The lookup runs synchronously because constructors cannot await; for an unknown id it
            // returns null, and the participant's own id and name are shown.
            var contact = AsyncHelpers.RunSync(() => LocalDatabase.Instance.GetContactAsync(participant.UserId));
            fillWithContact(contact ?? new Contact(participant.UserId) { Name = participant.UserFio });
        }

        /// <summary>
        /// Id and name are set before any await. The photo path is awaited only when a photo name
        /// exists, so IconUrl may arrive after the constructor has returned, and callers cannot
        /// wait for it.
        /// </summary>
        async void fillWithContact(Contact contact)
        {
            UserId = contact.UserId;
            Name = contact.Name;
            IconUrl = string.IsNullOrEmpty(contact.PhotoName) ? null : await ContactHelper.GetPhotoPath(contact);
        }
    }
}
