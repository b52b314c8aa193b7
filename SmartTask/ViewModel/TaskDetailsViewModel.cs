/*
 * Turns a TaskDetails record into display-ready values for a task detail screen. Dates become
 * formatted strings or empty text, status and priority become flags and colors, and each
 * participant becomes a PersonViewModel looked up in the local contact database. Participants are
 * shown two at a time: the Participants setter resets paging, setNextParticipants fills the first
 * and second slots from _currentParticipantIndex, and ShowNextParticipants moves to the following
 * pair while HasMoreParticipants is true. Every property setter goes through the inherited
 * SetPropertyChanged helper.
 */
using SmartTask.Model;
using Xamarin.Forms;
using SmartTask.Helpers;
using Common.Core.Helpers;
using System;
using Common.Core.Tools;
using Common.Core.Model;

namespace SmartTask.ViewModel
{
    public class TaskDetailsViewModel : DetailViewModel
    {
        #region Fields

        private string _addedName;
        private string _dateAdd;
        private string _performerName;
        private string _declarerName;
        private bool _isImportant;
        private ObservableCollectionFast<PersonViewModel> _participants;
        private string _participantsString;
        private string _description;
        private string _dateDone;
        private Color _dateDoneColor;
        private string _dateRemind;
        private string _status;
        private Color _dateRemindColor;
        private bool _isDone;
        private bool _hasMoreParticipants;
        private Color _moreParticipantsColor;
        private string _firstParticipantPhoto;
        private string _firstParticipantName;
        private string _secondParticipantPhoto;
        private string _secondParticipantName;
        private bool _hasParticipants;
        private bool _hasSecondParticipant;

        /// <summary>
        /// Position inside Participants. After a page is filled it points at the last participant
        /// shown (the second slot if present), so ShowNextParticipants increments it once to reach
        /// the next one not yet shown.
        /// </summary>
        private int _currentParticipantIndex;

        #endregion

        #region Constructor
        public TaskDetailsViewModel()
        {
            // Starts with an empty collection so setNextParticipants has a non-null list; through
            // the setter this also sets HasParticipants to false.
            Participants = new ObservableCollectionFast<PersonViewModel>();
        }

        public TaskDetailsViewModel(TaskDetails details)
            : this()
        {
            AddedName = details.AddedFio;
            // DateTime.MinValue marks an unset date and is shown as empty text; any other value
            // uses the day.month.year hours:minutes format.
            DateAdd = details.DateAdd != DateTime.MinValue ? details.DateAdd.ToString("dd.MM.yyyy HH:mm") : string.Empty;
            PerformerName = details.Performer;
            DeclarerName = details.Declarer;
            IsImportant = details.Priority > 0;

            // Filled as a separate collection and then assigned, because only assigning
            // Participants runs the setter that resets paging and fills the visible slots; adding
            // to the existing collection would not.
            var persons = new ObservableCollectionFast<PersonViewModel>();

            foreach (var item in details.Participants)
            {
                var person = new PersonViewModel();
                // Blocks on the asynchronous local database lookup for each participant in turn; a
                // contact found there supplies the name and, when it has a photo name, a photo
                // path.
                var contact = AsyncHelpers.RunSync( () => LocalDatabase.Instance.GetContactAsync(item.UserId));
                if (contact != null)
                {
                    person.Name = contact.Name;
                    person.IconUrl = string.IsNullOrEmpty(contact.PhotoName) ? null : AsyncHelpers.RunSync(() => ContactHelper.GetPhotoPath(contact));
                }
                else
                {
                    // Without a local contact the name from the task record is used and IconUrl
                    // stays null, so setNextParticipants shows the placeholder image.
                    person.Name = item.UserFio;
                }
                persons.Add(person);
            }
            Participants = persons;


            Description = details.Descript;
            DateDone = details.DatePlan != DateTime.MinValue ? details.DatePlan.ToString("dd.MM.yyyy HH:mm") : string.Empty;
            DateRemind = details.DateRemind != DateTime.MinValue ? details.DateRemind.ToString("dd.MM.yyyy HH:mm") : string.Empty;
            // A status of "+" counts as done; IsDone is set before the two color calls because
            // both pass it to DateHelper.GetDateColor.
            IsDone = details.Status == "+";
            DateDoneColor = DateHelper.GetDateColor(details.DatePlan, IsDone);
            DateRemindColor = DateHelper.GetDateColor(details.DateRemind, IsDone);
            Status = StatusHelper.GetStatusString(details, true);
        }

        #endregion

        #region Public properties
        public string AddedName
        {
            get { return _addedName; }
            set { SetPropertyChanged(ref _addedName, value); }
        }

        public string DateAdd
        {
            get { return _dateAdd; }
            set { SetPropertyChanged(ref _dateAdd, value); }
        }

        public string PerformerName
        {
            get { return _performerName; }
            set { SetPropertyChanged(ref _performerName, value); }
        }

        public string DeclarerName
        {
            get { return _declarerName; }
            set { SetPropertyChanged(ref _declarerName, value); }
        }

        public bool IsImportant
        {
            get { return _isImportant; }
            set { SetPropertyChanged(ref _isImportant, value); }
        }

        public ObservableCollectionFast<PersonViewModel> Participants
        {
            get { return _participants; }
            // Assigning null would throw at Count. Each assignment restarts paging at the first
            // participant and refills the visible slots.
            set
            {
                SetPropertyChanged(ref _participants, value);
                _currentParticipantIndex = 0;
                HasParticipants = Participants.Count > 0;
                setNextParticipants();
            }
        }

        public string ParticipantsString
        {
            get { return _participantsString; }
            set { SetPropertyChanged(ref _participantsString, value); }
        }

        public string Description
        {
            get { return _description; }
            set { SetPropertyChanged(ref _description, value); }
        }

        public string DateDone
        {
            get { return _dateDone; }
            set { SetPropertyChanged(ref _dateDone, value); }
        }

        public Color DateDoneColor
        {
            get { return _dateDoneColor; }
            set { SetPropertyChanged(ref _dateDoneColor, value); }
        }

        public string DateRemind
        {
            get { return _dateRemind; }
            set { SetPropertyChanged(ref _dateRemind, value); }
        }

        public Color DateRemindColor
        {
            get { return _dateRemindColor; }
            set { SetPropertyChanged(ref _dateRemindColor, value); }
        }

        public string Status
        {
            get { return _status; }
            set { SetPropertyChanged(ref _status, value); }
        }

        public bool IsDone
        {
            get { return _isDone; }
            set { SetPropertyChanged(ref _isDone, value); }
        }

        public bool HasMoreParticipants
        {
            get { return _hasMoreParticipants; }
            set
            {
                SetPropertyChanged(ref _hasMoreParticipants, value);
                // Keeps the indicator color in step with the flag: one fixed color when more
                // participants remain, another otherwise.
                MoreParticipantsColor = Color.FromHex(HasMoreParticipants ? "#91C04F" : "#848484");
            }
        }

        public Color MoreParticipantsColor
        {
            get { return _moreParticipantsColor; }
            set { SetPropertyChanged(ref _moreParticipantsColor, value); }
        }


        public string FirstParticipantPhoto
        {
            get { return _firstParticipantPhoto; }
            set { SetPropertyChanged(ref _firstParticipantPhoto, value); }
        }


        public string FirstParticipantName
        {
            get { return _firstParticipantName; }
            set { SetPropertyChanged(ref _firstParticipantName, value); }
        }


        public string SecondParticipantPhoto
        {
            get { return _secondParticipantPhoto; }
            set { SetPropertyChanged(ref _secondParticipantPhoto, value); }
        }


        public string SecondParticipantName
        {
            get { return _secondParticipantName; }
            set { SetPropertyChanged(ref _secondParticipantName, value); }
        }

        public bool HasParticipants
        {
            get { return _hasParticipants; }
            set { SetPropertyChanged(ref _hasParticipants, value); }
        }

        public bool HasSecondParticipant
        {
            get { return _hasSecondParticipant; }
            set { SetPropertyChanged(ref _hasSecondParticipant, value); }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Does nothing once the last page is shown; otherwise steps past the last shown
        /// participant and fills the next pair.
        /// </summary>
        public void ShowNextParticipants()
        {
            if (!HasMoreParticipants)
                return;
            _currentParticipantIndex++;
            setNextParticipants();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Fills the first slot from _currentParticipantIndex and, if another participant remains,
        /// advances the index and fills the second. With five participants, index 0 shows 0 and 1,
        /// leaves the index at 1 and sets more to true; the next call shows 2 and 3; the one after
        /// shows only 4 and sets more to false. With no participants left, only
        /// HasSecondParticipant is cleared and the other slot values keep what they held.
        /// </summary>
        private void setNextParticipants()
        {
            HasSecondParticipant = false;
            int remainingCount = Participants.Count - _currentParticipantIndex;
            if (remainingCount > 0)
            {
                // On phones, names longer than seven characters are cut to eight plus an ellipsis,
                // so "ABCDEFGHIJ" becomes "ABCDEFGH..."; other devices get the full name.
                FirstParticipantName = Device.Idiom == TargetIdiom.Phone && Participants[_currentParticipantIndex].Name.Length > 7
                        ? Participants[_currentParticipantIndex].Name.Substring(0, 8) + "..."
                        : Participants[_currentParticipantIndex].Name;
                // A null IconUrl falls back to the bundled placeholder image.
                FirstParticipantPhoto = Participants[_currentParticipantIndex].IconUrl ?? "siluet.png";
                if (remainingCount > 1)
                {
                    _currentParticipantIndex++;
                    HasSecondParticipant = true;
                    SecondParticipantName = Device.Idiom == TargetIdiom.Phone && Participants[_currentParticipantIndex].Name.Length > 7
                        ? Participants[_currentParticipantIndex].Name.Substring(0, 8) + "..."
                        : Participants[_currentParticipantIndex].Name;
                    SecondParticipantPhoto = Participants[_currentParticipantIndex].IconUrl ?? "siluet.png";
                }
                // More than two remaining means at least one participant lies beyond this pair.
                HasMoreParticipants = remainingCount > 2;
            }
        }


        #endregion
    }
}
