using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Core.Helpers;
using Common.Core.Model;
using Common.Core.Tools;
using Common.Core.ViewModel;
using SmartTask.Helpers;
using SmartTask.Model;
using SmartTask.Properties;
using SmartTask.Repository;
using Xamarin.Forms;

namespace SmartTask.ViewModel
{
    /// <summary>
    /// Outcome of the required-field check and of adding or saving a task.
    /// </summary>
    public class SaveTaskResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// View model of the page that creates a task, edits one, or creates one by example.
    /// </summary>
    public class AddTaskPageViewModel : BaseViewModel
    {
        int _id;
        bool _isEdit;
        string _toolbarTitle;
        bool _isCreateVisible;
        Contact _performer;
        string _performerName;
        List<Contact> _participants;
        string _participantsString;
        Contact _initiator;
        string _initiatorName;
        bool _isPriority;
        string _priorityImage;
        DateTime _doneDate;
        TimeSpan _doneTime;
        string _doneDateString;
        string _doneTimeString;
        Color _doneDateColor;
        DateTime _remindDate;
        TimeSpan _remindTime;
        string _remindDateString;
        string _remindTimeString;
        Color _remindDateColor;
        string _description;

        /// <summary>
        /// The edited task as it was opened; the changes and the attachments removed are found
        /// against it.
        /// </summary>
        TaskDetails _original;
        List<AttachmentFileViewModel> _originalAttachments = new List<AttachmentFileViewModel>();

        /// <summary>
        /// A new task comes from the signed-in user and has no dates set.
        /// </summary>
        public AddTaskPageViewModel()
        {
            Attachments = new ObservableCollectionFast<AttachmentFileViewModel>();
            IsEdit = false;
            Participants = new List<Contact>();
            Initiator = new Contact(Common.Core.Helpers.Settings.UserId) { Name = Common.Core.Helpers.Settings.UserName };
            IsPriority = false;
            DoneDate = DateTime.MinValue;
            RemindDate = DateTime.MinValue;
        }

        #region Properties

        /// <summary>
        /// The task id: the edited task, or the new one once AddTask succeeded.
        /// </summary>
        public int Id
        {
            get { return _id; }
            set { SetPropertyChanged(ref _id, value); }
        }

        /// <summary>
        /// In edit mode the back button saves, so the create label is hidden.
        /// </summary>
        public bool IsEdit
        {
            get { return _isEdit; }
            set
            {
                SetPropertyChanged(ref _isEdit, value);
                ToolbarTitle = IsEdit ? Resources.TaskEditing : Resources.NewTask;
                IsCreateVisible = !IsEdit;
            }
        }

        public string ToolbarTitle
        {
            get { return _toolbarTitle; }
            set { SetPropertyChanged(ref _toolbarTitle, value); }
        }

        public bool IsCreateVisible
        {
            get { return _isCreateVisible; }
            set { SetPropertyChanged(ref _isCreateVisible, value); }
        }

        public Contact Performer
        {
            get { return _performer; }
            set
            {
                SetPropertyChanged(ref _performer, value);
                PerformerName = Performer?.Name;
            }
        }

        public string PerformerName
        {
            get { return _performerName; }
            set { SetPropertyChanged(ref _performerName, value); }
        }

        /// <summary>
        /// Participants typed in as free text have only a Name.
        /// </summary>
        public List<Contact> Participants
        {
            get { return _participants; }
            set
            {
                SetPropertyChanged(ref _participants, value ?? new List<Contact>());
                ParticipantsString = string.Join(", ", Participants.Select(p => p.Name));
            }
        }

        public string ParticipantsString
        {
            get { return _participantsString; }
            set { SetPropertyChanged(ref _participantsString, value); }
        }

        public Contact Initiator
        {
            get { return _initiator; }
            set
            {
                SetPropertyChanged(ref _initiator, value);
                InitiatorName = Initiator?.Name;
            }
        }

        public string InitiatorName
        {
            get { return _initiatorName; }
            set { SetPropertyChanged(ref _initiatorName, value); }
        }

        public bool IsPriority
        {
            get { return _isPriority; }
            set
            {
                SetPropertyChanged(ref _isPriority, value);
                PriorityImage = IsPriority ? "switch_enable_clean.png" : "switch_disable.png";
            }
        }

        public string PriorityImage
        {
            get { return _priorityImage; }
            set { SetPropertyChanged(ref _priorityImage, value); }
        }

        /// <summary>
        /// The date part of "perform by"; DateTime.MinValue means not set.
        /// </summary>
        public DateTime DoneDate
        {
            get { return _doneDate; }
            set
            {
                SetPropertyChanged(ref _doneDate, value);
                updateDoneDate();
            }
        }

        public TimeSpan DoneTime
        {
            get { return _doneTime; }
            set
            {
                SetPropertyChanged(ref _doneTime, value);
                updateDoneDate();
            }
        }

        public string DoneDateString
        {
            get { return _doneDateString; }
            set { SetPropertyChanged(ref _doneDateString, value); }
        }

        public string DoneTimeString
        {
            get { return _doneTimeString; }
            set { SetPropertyChanged(ref _doneTimeString, value); }
        }

        public Color DoneDateColor
        {
            get { return _doneDateColor; }
            set { SetPropertyChanged(ref _doneDateColor, value); }
        }

        /// <summary>
        /// The date part of the reminder; DateTime.MinValue means not set.
        /// </summary>
        public DateTime RemindDate
        {
            get { return _remindDate; }
            set
            {
                SetPropertyChanged(ref _remindDate, value);
                updateRemindDate();
            }
        }

        public TimeSpan RemindTime
        {
            get { return _remindTime; }
            set
            {
                SetPropertyChanged(ref _remindTime, value);
                updateRemindDate();
            }
        }

        public string RemindDateString
        {
            get { return _remindDateString; }
            set { SetPropertyChanged(ref _remindDateString, value); }
        }

        public string RemindTimeString
        {
            get { return _remindTimeString; }
            set { SetPropertyChanged(ref _remindTimeString, value); }
        }

        public Color RemindDateColor
        {
            get { return _remindDateColor; }
            set { SetPropertyChanged(ref _remindDateColor, value); }
        }

        public string Description
        {
            get { return _description; }
            set { SetPropertyChanged(ref _description, value); }
        }

        /// <summary>
        /// The task's attachments; files picked on the page have a File and no server record yet.
        /// </summary>
        public ObservableCollectionFast<AttachmentFileViewModel> Attachments { get; private set; }

        public bool IsAttachmentsChanged { get; set; }

        #endregion

        #region Filling

        /// <summary>
        /// A performer with no cached contact is shown by the id alone.
        /// </summary>
        public void FillPerformer(string performerId)
        {
            Performer = findContact(performerId, null);
        }

        /// <summary>
        /// Fills the page from a task. By example the fields are copied into a new task, without the
        /// attachments; otherwise the task itself is edited.
        /// </summary>
        public void FillData(TaskDetails details, bool byExample)
        {
            IsEdit = !byExample;
            Id = byExample ? 0 : details.Id;

            Performer = findContact(details.PerformerId, details.Performer);
            Initiator = findContact(details.DeclarerId, details.Declarer);
            Participants = details.Participants.Select(p => findContact(p.UserId, p.UserFio)).ToList();
            IsPriority = details.Priority > 0;
            Description = details.Descript;

            DoneDate = details.DatePlan == DateTime.MinValue ? DateTime.MinValue : details.DatePlan.Date;
            DoneTime = details.DatePlan == DateTime.MinValue ? TimeSpan.Zero : details.DatePlan.TimeOfDay;
            RemindDate = details.DateRemind == DateTime.MinValue ? DateTime.MinValue : details.DateRemind.Date;
            RemindTime = details.DateRemind == DateTime.MinValue ? TimeSpan.Zero : details.DateRemind.TimeOfDay;

            if (IsEdit)
            {
                foreach (var attachment in details.Attachments)
                    Attachments.Add(new AttachmentFileViewModel(attachment));
                _original = details;
                _originalAttachments = Attachments.ToList();
            }
            IsAttachmentsChanged = false;
        }

        /// <summary>
        /// The cached contact of the user, else one made of the id and the name the task carries;
        /// a free-text participant (no id) gets only the name.
        /// </summary>
        Contact findContact(string userId, string name)
        {
            if (string.IsNullOrEmpty(userId))
                return new Contact { Name = name };

            return AsyncHelpers.RunSync(() => LocalDatabase.Instance.GetContactAsync(userId))
                ?? new Contact(userId) { Name = name ?? userId };
        }

        void updateDoneDate()
        {
            DoneDateString = dateString(DoneDate);
            DoneTimeString = timeString(DoneDate, DoneTime);
            DoneDateColor = dateColor(DoneDate, DoneTime);
        }

        void updateRemindDate()
        {
            RemindDateString = dateString(RemindDate);
            RemindTimeString = timeString(RemindDate, RemindTime);
            RemindDateColor = dateColor(RemindDate, RemindTime);
        }

        static string dateString(DateTime date) => date == DateTime.MinValue ? "--.--.----" : date.ToString("dd.MM.yyyy");

        static string timeString(DateTime date, TimeSpan time) => date == DateTime.MinValue && time == TimeSpan.Zero ? "--:--" : time.ToString(@"hh\:mm");

        static Color dateColor(DateTime date, TimeSpan time) => date == DateTime.MinValue ? Color.FromHex("#848484") : DateHelper.GetDateColor(combine(date, time), false);

        static DateTime combine(DateTime date, TimeSpan time) => date == DateTime.MinValue ? DateTime.MinValue : date.Date + time;

        #endregion

        #region Saving

        /// <summary>
        /// Names the first required field, in the order of the form, that is left empty: the
        /// performer, the perform date, the description. Null when all are filled.
        /// </summary>
        public SaveTaskResult CheckRequiredFields()
        {
            string field = null;
            if (string.IsNullOrEmpty(Performer?.UserId))
                field = Resources.Performer;
            else if (DoneDate == DateTime.MinValue)
                field = Resources.PerformDate;
            else if (string.IsNullOrWhiteSpace(Description))
                field = Resources.TaskDescription;

            if (field == null)
                return null;

            return new SaveTaskResult
            {
                Success = false,
                ErrorMessage = string.Format(Resources.RequiredFieldIsEmpty, field)
            };
        }

        /// <summary>
        /// True when a field of the edited task differs from the task as it was opened.
        /// </summary>
        public bool CheckIsEdited()
        {
            if (_original == null)
                return true;

            var participants = Participants.Select(p => string.IsNullOrEmpty(p.UserId) ? p.Name : p.UserId);
            var originalParticipants = _original.Participants.Select(p => string.IsNullOrEmpty(p.UserId) ? p.UserFio : p.UserId);

            return Performer?.UserId != _original.PerformerId
                || Initiator?.UserId != _original.DeclarerId
                || IsPriority != _original.Priority > 0
                || combine(DoneDate, DoneTime) != _original.DatePlan
                || combine(RemindDate, RemindTime) != _original.DateRemind
                || (Description ?? string.Empty) != (_original.Descript ?? string.Empty)
                || !participants.SequenceEqual(originalParticipants);
        }

        /// <summary>
        /// DESKTOP.TASK.ADD; the reply is the new task's id, which is kept in Id.
        /// </summary>
        public async Task<SaveTaskResult> AddTask()
        {
            var reply = await TaskRepository.AddTask(Performer.UserId, taskName(), combine(DoneDate, DoneTime), Description,
                IsPriority ? 1 : 0, combine(RemindDate, RemindTime), participants(), Initiator?.UserId);

            int id;
            var success = int.TryParse(reply, out id) && id > 0;
            if (success)
                Id = id;

            return new SaveTaskResult { Success = success };
        }

        /// <summary>
        /// DESKTOP.UPDATETASK; the reply is true or false.
        /// </summary>
        public async Task<SaveTaskResult> SaveTask()
        {
            var reply = await TaskRepository.EditTask(Id, Performer.UserId, taskName(), combine(DoneDate, DoneTime), Description,
                IsPriority ? 1 : 0, combine(RemindDate, RemindTime), participants(), Initiator?.UserId);

            return new SaveTaskResult { Success = isTrue(reply) };
        }

        /// <summary>
        /// Uploads the files picked on the page and adds them to the task, and removes from the
        /// task the attachments taken off the page. False if any of these failed.
        /// </summary>
        public async Task<bool> UpdateAttachment()
        {
            var success = true;

            foreach (var attachment in Attachments.Where(a => a.File != null).ToList())
            {
                var tempName = await FileUploaderPCL.UploadFile(attachment.File.FileName, attachment.File.DataArray);
                if (string.IsNullOrEmpty(tempName) || !isTrue(await AttachmentRepository.AddAttachment(Id, attachment.Name, tempName)))
                    success = false;
            }

            foreach (var removed in _originalAttachments.Where(a => !Attachments.Contains(a)).ToList())
            {
                if (!isTrue(await AttachmentRepository.RemoveAttachment(Id, removed.Ndor)))
                    success = false;
            }

            return success;
        }

        /// <summary>
        /// The page has no title field: the title is the first line of the description, and an
        /// edited task keeps its own title while the description is unchanged.
        /// </summary>
        string taskName()
        {
            if (_original != null && (Description ?? string.Empty) == (_original.Descript ?? string.Empty))
                return _original.Name;

            return (Description ?? string.Empty).Trim().Split('\n')[0].Trim();
        }

        List<Participant> participants()
        {
            return Participants.Select(p => new Participant { UserId = p.UserId, UserFio = p.Name }).ToList();
        }

        static bool isTrue(string reply)
        {
            bool value;
            return bool.TryParse(reply?.Trim(), out value) && value;
        }

        #endregion
    }
}
