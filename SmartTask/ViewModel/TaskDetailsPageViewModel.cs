/*
 * Drives a task details page: it loads the details for Id, refreshes the contacts they mention,
 * and builds three groups of rows for attachments, discussion and history. Each group holds its
 * entries or a placeholder, and the first two end with an add row. It also steps through a Tasks
 * list, caching the current position so the arrows and moves can skip a search. Attachment removal
 * and new comments update the groups locally. Adding an attachment reloads everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.Core.ViewModel;
using SmartTask.Model;
using Common.Core.Tools;
using SmartTask.Repository;
using SmartTask.Properties;
using Common.Core.Model;
using Common.Core.Helpers;
using SmartTask.Helpers;
using Common.Core.Repository;
using Acr.UserDialogs;
using Xamarin.Forms;
using Plugin.FilePicker.Abstractions;

namespace SmartTask.ViewModel
{
    public class TaskDetailsPageViewModel : TaskViewModel
    {
        TaskDetailsViewModel _details;

        public TaskDetailsViewModel Details
        {
            get { return _details; }
            set { SetPropertyChanged(ref _details, value); }
        }

        TaskDetails _taskDetails;

        public TaskDetails TaskDetails
        {
            get { return _taskDetails; }
            set
            {
                SetPropertyChanged(ref _taskDetails, value);
                // Changing the task also recomputes the arrows: green when a neighbour exists in
                // Tasks, grey at either end or with no Tasks.
                var taskIndex = GetTaskIndex(TaskDetails.Id);
                // With 5 tasks and this task at index 4, the test 4 < 4 fails, so next is grey
                // while prev is green.
                NextArrowColor = Color.FromHex(taskIndex < (Tasks?.Count ?? 0) - 1 ? "#91C04F" : "#BCBCBC");
                PrevArrowColor = Color.FromHex(taskIndex > 0 ? "#91C04F" : "#BCBCBC");
            }
        }

        ObservableCollectionFast<DetailsGroupViewModel> _groups;

        public ObservableCollectionFast<DetailsGroupViewModel> Groups
        {
            get { return _groups; }
            set { SetPropertyChanged(ref _groups, value); }
        }

        /// <summary>
        /// Created once and cleared on each fill, unlike the discussion and history groups, which
        /// are replaced on every load.
        /// </summary>
        DetailsGroupViewModel _attachmentsGroup = new DetailsGroupViewModel { Name = Resources.Attachments };

        public DetailsGroupViewModel AttachmentsGroup
        {
            get { return _attachmentsGroup; }
            set { SetPropertyChanged(ref _attachmentsGroup, value); }
        }

        DetailsGroupViewModel _discussionGroup;

        public DetailsGroupViewModel DiscussionGroup
        {
            get { return _discussionGroup; }
            set { SetPropertyChanged(ref _discussionGroup, value); }
        }

        DetailsGroupViewModel _historyGroup;

        public DetailsGroupViewModel HistoryGroup
        {
            get { return _historyGroup; }
            set { SetPropertyChanged(ref _historyGroup, value); }
        }

        public List<TaskItem> Tasks { get; set; }

        string _doneIcon = "accept_black.png";

        public string DoneIcon
        {
            get { return _doneIcon; }
            set { SetPropertyChanged(ref _doneIcon, value); }
        }

        string _doneLabel = Resources.CheckDone;

        public string DoneLabel
        {
            get { return _doneLabel; }
            set { SetPropertyChanged(ref _doneLabel, value); }
        }

        public ICommand CommentEntryFocusedCommand { get; set; }

        Color _nextArrowColor;

        public Color NextArrowColor
        {
            get { return _nextArrowColor; }
            set { SetPropertyChanged(ref _nextArrowColor, value); }
        }

        Color _prevArrowColor;

        public Color PrevArrowColor
        {
            get { return _prevArrowColor; }
            set { SetPropertyChanged(ref _prevArrowColor, value); }
        }

        public TaskDetailsPageViewModel()
        {
            Groups = new ObservableCollectionFast<DetailsGroupViewModel>();
        }

        /// <summary>
        /// Order matters: assigning TaskDetails updates the arrows. Contacts are saved before the
        /// rows are built because each CommentViewModel reads its author's photo from the local
        /// store while being constructed.
        /// </summary>
        public async Task LoadTaskDetails()
        {
            // A call made while busy returns at once rather than queueing; the Busy scope is
            // disposed even if loading throws.
            if (IsBusy)
                return;

            using (new Busy(this))
            {
                var details = await GetTaskDetails();
                TaskDetails = details;
                await fillContacts(details);
                fillTaskDetailsViewModel(details);
            }
        }

        /// <summary>
        /// A null result becomes an empty TaskDetails, so callers never receive null.
        /// </summary>
        protected async Task<TaskDetails> GetTaskDetails() => await TaskRepository.GetTaskDetails(Id) ?? new TaskDetails();

        /// <summary>
        /// Collects each distinct non-empty user id from participants, then from comment authors;
        /// participants A, B and comments by B, C give A, B, C. Unknown ids go out as bare
        /// Contacts, and only the returned contacts are written back.
        /// </summary>
        async Task fillContacts(TaskDetails details)
        {
            var contIds = new List<string>();
            foreach (var part in details.Participants)
            {
                var id = part.UserId;
                if (!string.IsNullOrEmpty(id) && !contIds.Contains(id))
                    contIds.Add(id);
            }

            foreach (var comment in details.Comments)
            {
                var id = comment.UserId;
                if (!string.IsNullOrEmpty(id) && !contIds.Contains(id))
                    contIds.Add(id);
            }

            var contacts = new List<Contact>();
            foreach (var id in contIds)
                contacts.Add(await LocalDatabase.Instance.GetContactAsync(id) ?? new Contact(id));

            // No ids means no server call.
            if (contacts.Count == 0)
                return;

            var downloadedMembers = await ContactsRepository.UpdateContacts(contacts, false, true);
            if (downloadedMembers == null || downloadedMembers.Count == 0)
                return;

            foreach (var downloadedMember in downloadedMembers)
                await LocalDatabase.Instance.UpdateOrSaveContactAsync(downloadedMember);
        }

        void fillTaskDetailsViewModel(TaskDetails details)
        {
            // Status "+" means done and "-" means canceled; either one turns the done button into
            // a return-to-work action.
            IsDone = details.Status == "+";
            IsCanceled = details.Status == "-";
            DoneIcon = IsDone || IsCanceled ? "return_icon.png" : "accept_black.png"; 
            DoneLabel = IsDone || IsCanceled ? Resources.ReturnToWork : Resources.CheckDone;

            Details = new TaskDetailsViewModel(details);

            Groups.Clear();

            fillAttachments(details.Attachments);
            Groups.Add(AttachmentsGroup);

            DiscussionGroup = new DetailsGroupViewModel
            {
                Name = Resources.Discussion
            };

            if (details.Comments.Count > 0)
            {
                foreach (var comment in details.Comments)
                    DiscussionGroup.Add(new CommentViewModel(comment));
            }
            else
                DiscussionGroup.Add(new NoItemsViewModel(Resources.NoMessages));

            // The add row always stays last; AddComment inserts new comments just above it.
            DiscussionGroup.Add(new AddCommentViewModel {
                AddCommentCommand = new Command(AddComment)
            });
            Groups.Add(DiscussionGroup);

            HistoryGroup = new DetailsGroupViewModel
            {
                Name = Resources.TaskChanges
            };

            if (details.History.Count > 0)
            {
                foreach (var his in details.History)
                    HistoryGroup.Add(new HistoryItemViewModel(his));
            }
            else
                HistoryGroup.Add(new NoItemsViewModel(Resources.NoHistory));

            Groups.Add(HistoryGroup);
        }

        /// <summary>
        /// Rebuilds the group in place: one row per attachment, each wired to RemoveAttachment, or
        /// else a placeholder, then the add row last. RemoveAttachment's count check relies on this
        /// shape.
        /// </summary>
        void fillAttachments(List<Attachment> attachments)
        {
            AttachmentsGroup.Clear();
            if (attachments.Count > 0)
            {
                foreach (var att in attachments)
                    AttachmentsGroup.Add(new AttachmentViewModel(att){
                        RemoveAttachmentCommand = new Command(RemoveAttachment)
                    });
            }
            else
                AttachmentsGroup.Add(new NoItemsViewModel(Resources.NoAttachments));

            AttachmentsGroup.Add(new AddAttachmentViewModel());
        }

        int _taskIndex = -1;

        /// <summary>
        /// Moves Id to the previous or next task in Tasks and returns true. It returns false when
        /// Id is not in the list or is already at that end. For index 2 of 5, toPrev gives index 1.
        /// Only Id changes here; the details are not reloaded.
        /// </summary>
        public bool SwitchAnotherTask(bool toPrev)
        {
            // The cache is used only while it still points at Id; otherwise the list is searched.
            _taskIndex = GetTaskIndex(Id);
            if (_taskIndex < 0)
                return false;

            if (toPrev)
            {
                if (_taskIndex == 0)
                    return false;
                _taskIndex--;
            }
            else
            {
                if (_taskIndex == Tasks.Count - 1)
                    return false;
                _taskIndex++;
            }

            Id = Tasks[_taskIndex].Id;
            return true;
        }

        /// <summary>
        /// Returns the position of id in Tasks, or -1 when Tasks is null or holds no such id; the
        /// fallback is a linear scan from the start.
        /// </summary>
        public int GetTaskIndex(int id)
        {
            if (Tasks == null)
                return -1;

            // A cached index wins over the search while it still points at this id.
            if (_taskIndex >= 0 && _taskIndex < Tasks.Count && Tasks[_taskIndex].Id == id)
                return _taskIndex;

            for (var i = 0; i < Tasks.Count; i++)
            {
                if (Tasks[i].Id == id)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// index must be below Tasks.Count; only a null list or a negative index is ignored. The
        /// cache is reset because the removal shifts later positions.
        /// </summary>
        public void RemoveTaskAtIndex(int index)
        {
            if (Tasks == null || index < 0)
                return;

            Tasks.RemoveAt(index);
            _taskIndex = -1;
        }

        /// <summary>
        /// Uploads the file first to get a temporary name, then links that name to the task.
        /// Success reloads all details under a loading indicator; failure shows a toast.
        /// </summary>
        public async void AddAttachment(FileData fileData)
        {
            var tempName = await FileUploaderPCL.UploadFile(fileData.FileName, fileData.DataArray);
            var success = Convert.ToBoolean(await AttachmentRepository.AddAttachment(Id, fileData.FileName, tempName));
            if (success)
                await Extensions.ExecuteWithLoading(LoadTaskDetails(), Resources.Loading);
            else
                UserDialogs.Instance.Toast(Resources.UnableAddAttachment);
        }

        /// <summary>
        /// Removes the row at once, then asks the server. On failure it shows a toast and rebuilds
        /// the group from TaskDetails.Attachments, which still holds the last loaded list.
        /// </summary>
        public async void RemoveAttachment(object ndorObj)
        {
            var ndor = Convert.ToInt32(ndorObj);
            // Two rows with no placeholder means one attachment plus the add row, so a placeholder
            // goes in first: [att 7, add] becomes [placeholder, att 7, add], then [placeholder,
            // add].
            if (AttachmentsGroup.Count == 2 && !(AttachmentsGroup[0] is NoItemsViewModel))
                AttachmentsGroup.Insert(0, new NoItemsViewModel(Resources.NoAttachments));

            var att = AttachmentsGroup.OfType<AttachmentViewModel>().FirstOrDefault(a => a.Ndor == ndor);
            AttachmentsGroup.Remove(att);

            var success = Convert.ToBoolean(await AttachmentRepository.RemoveAttachment(Id, ndor));
            if (!success)
            {
                UserDialogs.Instance.Toast(Resources.UnableRemoveAttachment);
                fillAttachments(TaskDetails.Attachments);
            }
        }

        /// <summary>
        /// Blank or whitespace text is ignored. Otherwise the comment is sent, and a local row
        /// stamped with the current user and time is shown at once, without reloading.
        /// </summary>
        public async void AddComment(object textObj)
        {
            var text = Convert.ToString(textObj);
            if (string.IsNullOrWhiteSpace(text))
                return;

            CommentRepository.AddComment(Id, text);

            // remove no items, add new comment
            if (DiscussionGroup.Count == 2 && DiscussionGroup[0] is NoItemsViewModel)
                DiscussionGroup.RemoveAt(0);

            // Inserting at Count - 1 keeps the add row last: [c1, c2, add] gets the new comment at
            // index 2.
            var index = DiscussionGroup.Count - 1;
            DiscussionGroup.Insert(index, new CommentViewModel(new Comment {
                UserName = Common.Core.Helpers.Settings.UserName,
                UserId = Common.Core.Helpers.Settings.UserId,
                Date = DateTime.Now,
                Message = text
            }));
        }

        /// <summary>
        /// Sends "+" to mark an open task done, and an empty status to return a done or canceled
        /// task to work; the reply is converted to bool.
        /// </summary>
        public async Task<bool> CompleteTask() => Convert.ToBoolean(await TaskRepository.CompleteTask(Id, IsDone || IsCanceled ? string.Empty : "+", ""));
    }
}
