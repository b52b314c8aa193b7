using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SmartTask.ViewModel;
using Xamarin.Forms;
using Acr.UserDialogs;
using SmartTask.Model;
using SmartTask.Tools;
using Common.Core.Controls;
using Common.Core.Model;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Common.Core.Helpers;
using Common.Core.ViewModel;

namespace SmartTask.View
{
    /// <summary>
    /// Страница создания/редактирования задачи поручения
    /// </summary>
    public partial class AddTaskPage : AddTaskPageXaml
    {
        #region Public properties

        /// <summary>
        /// Событие создания задачи
        /// </summary>
        public event EventHandler<TaskCreatedEventArgs> TaskCreated;

        /// <summary>
        /// Событие, возникающее при редактировании задачи
        /// </summary>
        public event EventHandler TaskUpdated;

        #endregion

        /// <summary>
        /// Страница создания/редактирования задачи
        /// </summary>
        public AddTaskPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            // The attachments layout is rebuilt from this collection on every change, so any add
            // or remove elsewhere shows up here.
            ViewModel.Attachments.CollectionChanged += attachmentsCollectionChanged;
        }

        /// <param name="performerId"></param>
        public AddTaskPage(string performerId) : this()
        {
            // Both constructors chain to the parameterless one, so the attachment handler is
            // hooked before the view model is filled.
            ViewModel.FillPerformer(performerId);
        }

        /// <param name="details"></param>
        /// <param name="byExample"></param>
		public AddTaskPage(TaskDetails details, bool byExample = false) : this()
        {
            ViewModel.FillData(details, byExample);
        }

        /// <summary>
        /// Подключение событий после загрузки страницы контролов
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
        }

        /// <summary>
        /// Обработка события нажатия на кнопку назад
        /// </summary>
        private async void onBackTapped(object sender, EventArgs e)
        {
            // In edit mode the back button saves changes instead of just leaving; saveChanges
            // itself closes the page when nothing changed.
            if(ViewModel.IsEdit)
            {
                LogHelper.WriteToLog("SaveTask", "Start", "");
                await saveChanges();
                LogHelper.WriteToLog("SaveTask", "Saved", "");
            }
            else
            {
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Сохранение наменений в задачу
        /// </summary>
        private async Task saveChanges()
        {
            // In edit mode with no field or attachment changes, the page closes without saving,
            // validating or raising TaskUpdated.
            if (ViewModel.IsEdit && !ViewModel.CheckIsEdited() && !ViewModel.IsAttachmentsChanged) // if no new data were entered
            {
                await Navigation.PopAsync();
                return;
            }

            var result = ViewModel.CheckRequiredFields();
            var isFilled = result == null;

            if (isFilled)
            {
                // Reached only when CheckRequiredFields returned null; a non-null result from it
                // is a failed validation and skips the save entirely.
                result = ViewModel.IsEdit ? await ViewModel.SaveTask().ExecuteWithLoading(Properties.Resources.SavingTask) :
                    await ViewModel.AddTask().ExecuteWithLoading(Properties.Resources.CreatingTask);
            }

            // When the save fails the page is popped before the toast, so the user returns to the previous
            // screen; an empty required field keeps the form open. An empty error message falls back to
            // the no-rights text.
            if (!result.Success)
            {
                if (isFilled)
                    await Navigation.PopAsync();
                var mess = result.ErrorMessage;
                if (string.IsNullOrEmpty(mess))
                    mess = Properties.Resources.NoRightsChangeTaskDesc;
                UserDialogs.Instance.Toast(mess);
                return;
            }

            // Attachments are uploaded only after the task itself was saved; a failure here shows
            // a toast but still closes the page and raises the event below.
            if (!await ViewModel.UpdateAttachment().ExecuteWithLoading(ViewModel.IsEdit ? Properties.Resources.UpdatingAttachment : Properties.Resources.AddingAttachment))
            {
                UserDialogs.Instance.Toast(ViewModel.IsEdit ? Properties.Resources.ErrorWhileUpdatingAttachments : Properties.Resources.ErrorWhileAddingAttachments);
            }

            // The page is popped before TaskCreated or TaskUpdated fire, so listeners run after
            // navigation back.
            await Navigation.PopAsync();

            if (ViewModel.IsEdit)
			{
				TaskUpdated?.Invoke(this, EventArgs.Empty);
			}
			else
			{
				// The id passed to listeners is read from the view model after AddTask, so it must
				// be filled in by that call.
				TaskCreated?.Invoke(this, new TaskCreatedEventArgs(ViewModel.Id));
			}
		}

		public void OnButtonPressed(object o, EventArgs e)
		{
            
		}

        private void OnAddTaskClicked(object sender, EventArgs e)
		{
            
		}

        /// <summary>
        /// Обработка события нажатия на выбор ответственного
        /// </summary>
        private async void onPerformerTapped(object sender, EventArgs e)
        {
            var performersPage = new PerformersPage()
            {
                Padding = DefaultValues.DefaultThickness
            };
            // The same PerformersPage type serves both the responsible person and the initiator;
            // only the handler decides which property receives the choice.
            performersPage.PerformerSelected += (s, args) =>
                {
                    ViewModel.Performer = args.Performer;
                };
            await Navigation.PushAsync(performersPage);
        }

        /// <summary>
        /// Обработка события нажатия на выбор соисполнителей
        /// </summary>
        private async void onParticipantsTapped(object sender, EventArgs e)
        {
            var participantsPage = new ParticipantsPage(ViewModel.Participants)
            {
                Padding = DefaultValues.DefaultThickness
            };
            // Each selected participant is looked up in the local database; names with no stored
            // contact become a bare contact with only Name set, so no selection is dropped.
            participantsPage.ParticipantsSelected += async (s, args) =>
            {
                List<Contact> contacts = new List<Contact>();
                foreach(var participant in args.Participants)
                {
                    Contact contact = await Helpers.LocalDatabase.Instance.GetContactAsync(participant);
                    if (contact == null)
                        contact = new Contact()
                        {
                            Name = participant
                        };
                    contacts.Add(contact);
                }

                // The whole list is replaced at once after all lookups finish, rather than updated
                // per item.
                ViewModel.Participants = contacts;
            };
            await Navigation.PushAsync(participantsPage);
        }

        /// <summary>
        /// Обработка события нажатия на выбор инициатора
        /// </summary>
        private async void onInitiatorTapped(object sender, EventArgs e)
        {
            var performersPage = new PerformersPage()
            {
                Padding = DefaultValues.DefaultThickness
            };
            performersPage.PerformerSelected += (s, args) =>
            {
                ViewModel.Initiator = args.Performer;
            };
            await Navigation.PushAsync(performersPage);
        }

        /// <summary>
        /// Обработка события выбора даты завершения
        /// </summary>
        private async void onDoneDateTapped(object sender, EventArgs e)
        {
            var result = await selectDate(ViewModel.DoneDate);
            // A cancelled prompt leaves the current value unchanged.
            if (result.Ok)
            ViewModel.DoneDate = result.SelectedDate;
        }

        /// <summary>
        /// Обработка события выбора времени исполнения
        /// </summary>
        private async void onDoneTimeTapped(object sender, EventArgs e)
        {
            var result = await selectTime(ViewModel.DoneTime);
            if (result.Ok)
            {
                ViewModel.DoneTime = result.SelectedTime;
            }
        }

        /// <summary>
        /// Обработка события выбора даты напоминания
        /// </summary>
        private async void onRemindDateTapped(object sender, EventArgs e)
        {
            var result = await selectDate(ViewModel.RemindDate);
            if (result.Ok)
                ViewModel.RemindDate = result.SelectedDate;
        }

        /// <summary>
        /// Обработка события выбора времени напоминания
        /// </summary>
        private async void onRemindTimeTapped(object sender, EventArgs e)
        {
            var result = await selectTime(ViewModel.RemindTime);
            if (result.Ok)
            {
                ViewModel.RemindTime = result.SelectedTime;
            }
        }

        /// <summary>
        /// Выбор даты
        /// </summary>
        /// <param name="initDate">Преднастроенная дата</param>
        /// <returns>Возвращает выбранную дату</returns>
        private async Task<DatePromptResult> selectDate(DateTime initDate)
        {
            // DateTime.MinValue is treated as unset, so the picker opens on today instead.
            var date = initDate == DateTime.MinValue ? DateTime.Now : initDate;
            var config = new DatePromptConfig
            {
                MaximumDate = DateTime.MaxValue,
                IsCancellable = true,
                CancelText = Properties.Resources.Cancel,
                SelectedDate = date,
            };
            return await UserDialogs.Instance.DatePromptAsync(config);
        }

        /// <summary>
        /// Выбор времени
        /// </summary>
        /// <param name="initTime">Устанавливаемое предварительное время</param>
        /// <returns>Возвращает выбранное время</returns>
        private async Task<TimePromptResult> selectTime(TimeSpan initTime)
        {
            // TimeSpan.Zero is treated as unset, so the picker opens on the current time; a real
            // midnight value is therefore also replaced by the current time.
            var time = initTime == TimeSpan.Zero ? DateTime.Now.TimeOfDay : initTime;
            var config = new TimePromptConfig
            {
                Use24HourClock = true,
                MinuteInterval = 5,
                IsCancellable = true,
                CancelText = Properties.Resources.Cancel,
                SelectedTime = time,
            };
            return await UserDialogs.Instance.TimePromptAsync(config);
        }

        /// <summary>
        /// Обработка нажатия на кнопку добавления вложения
        /// </summary>
        private async void onAddAttachmentTapped(object sender, EventArgs e)
        {
            FileData data = await CrossFilePicker.Current.PickFile();
            // The picker may return null or a file without a name when the user cancels; both are
            // ignored.
            if (string.IsNullOrEmpty(data?.FileName))
                return;
            // The flag is set before adding so saveChanges treats the task as edited even if no
            // other field changed.
            ViewModel.IsAttachmentsChanged = true;
            ViewModel.Attachments.Add(new AttachmentFileViewModel(data));
        }

        /// <summary>
        /// Обработка нажатия на иконку добавления вложения
        /// </summary>
        private void onAttachmentIconTapped(object sender, EventArgs e)
        {
            // The icon and the button share one handler so both open the same file picker.
            onAddAttachmentTapped(sender, e);
        }

        /// <summary>
        /// Обработка событя изменения коллекции файлов вложений
        /// </summary>
        private void attachmentsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Views are recreated for every attachment on each change, each bound to its own view
            // model and wired to DeleteAttachment.
            attachmentsLayout.Children.Clear();
            foreach(var attachment in ViewModel.Attachments)
            {
                attachmentsLayout.Children.Add(new AttachmentView(new Command(DeleteAttachment))
                {
                    BindingContext = attachment
                });
            }
        }

        /// <summary>
        /// Удаляет прикрепленный файл
        /// </summary>
        /// <param name="view">Удаляемый файл</param>
        public void DeleteAttachment(object view)
        {
            ViewModel.IsAttachmentsChanged = true;
            // The command parameter is expected to be the AttachmentView itself; its binding
            // context identifies which attachment to remove.
            AttachmentFileViewModel attachmentViewModel = (view as AttachmentView).BindingContext as AttachmentFileViewModel;
            ViewModel.Attachments.Remove(attachmentViewModel);
        }

        /// <summary>
        /// Обработка изменения признака высокой важности
        /// </summary>
        private void onPriorityTapped(object sender, EventArgs e)
        {
            ViewModel.IsPriority = !ViewModel.IsPriority;
        }

        /// <summary>
        /// Обработка события нажатия кнопки создания
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void onCreateTapped(object sender, EventArgs e)
        {
            LogHelper.WriteToLog("CreateTask", "Start", "");
            await saveChanges();
            LogHelper.WriteToLog("CreateTask", "Created", "");
        }
    }

    /// <summary>
    /// XAML cannot name a generic base type, so this non-generic subclass stands between the page
    /// and BaseContentPage&lt;AddTaskPageViewModel&gt;.
    /// </summary>
    public class AddTaskPageXaml : BaseContentPage<AddTaskPageViewModel>
    {
    }
}
