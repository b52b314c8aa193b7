using System;
using System.Collections.Generic;
using Xamarin.Forms;
using SmartTask.Properties;
using Xamarin.Forms.Xaml;
using SmartTask.ViewModel;
using Common.Core.Model;
using Common.Core.Helpers;

namespace SmartTask.View
{
    /// <summary>
    /// Страница выбора участников задачи
    /// </summary>
    public partial class ParticipantsPage : ParticipantsPageXaml
    {
        #region Events

        /// <summary>
        /// Событие для уведомления о том, что участники выбраны
        /// </summary>
        public event EventHandler<ParticipantsSelectEventArgs> ParticipantsSelected;

        #endregion Events


        private IEnumerable<Contact> _participants;

        #region Constructors

        public ParticipantsPage()
        {
            InitializeComponent();

            // Скрываем NavigationBar
            NavigationPage.SetHasNavigationBar(this, false);

            // Устанавливаем заголовок у кнопки назад         
            NavigationPage.SetBackButtonTitle(this, "Назад");
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="participants">Список участников, которые должны быть проставлены по умолчанию</param>
        public ParticipantsPage(IEnumerable<Contact> participants)
            : this()
        {
            // The pre-checked participants are handed to the view model before anything is loaded,
            // so they are in place when init calls LoadMembers.
            ViewModel.PreCheckedParticipants = participants;
            _participants = participants;
        }

        #endregion Constructors

        #region Public Methods

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // init is async void, so OnLoaded returns before the members are loaded and any
            // exception from LoadMembers is not seen by this caller.
            init();
        }


        #endregion Public Methods

        #region Private Methods

        private async void init()
        {
            LogHelper.WriteToLog("LoadParticipants", "Request");
            // Загружаем участников
            await ViewModel.LoadMembers();
            LogHelper.WriteToLog("LoadParticipants", "Response");
        }

        #endregion Private Methods

        #region Event Handlers

        /// <summary>
        /// Тап по кнопке "назад" 
        /// </summary>
        /// <param name="sender">Объект, сгенерировавший событие</param>
        /// <param name="e">Параметры события</param>
        private async void onBackTapped(object sender, EventArgs e)
        {
            List<string> participants = new List<string>();
            // Собираем отмеченных участников
            foreach (PersonCheckableViewModel item in ViewModel.AllPersons)
            {
                if (item.IsChecked)
                    participants.Add(string.IsNullOrEmpty(item.UserId) ? item.Name : item.UserId);
            }

            // Вызываем событие
            ParticipantsSelected?.Invoke(this, new ParticipantsSelectEventArgs(participants));

            await Navigation.PopAsync();
        }

        /// <summary>
        /// Тап по кнопке "+" (добавить участника) 
        /// </summary>
        /// <param name="sender">Объект, сгенерировавший событие</param>
        /// <param name="e">Параметры события</param>
        private void onAddTapped(object sender, EventArgs e)
        {
            // This toggles between the search bar and the add-participant panel, as the markup
            // binds their visibility to opposite values of this flag.
            ViewModel.IsAddParticipant = !ViewModel.IsAddParticipant;
        }

        /// <summary>
        /// Тап по кнопке "Добавить участника" в виде <see cref="Label"/>
        /// </summary>
        /// <param name="sender">Объект, сгенерировавший событие</param>
        /// <param name="e">Параметры события</param>
        private void onAddParticipantTapped(object sender, EventArgs e)
        {
            string name = newParticipantEntry.Text;
            // An empty or whitespace-only name adds nothing, and the entry and add panel are left
            // as they are.
            if (string.IsNullOrWhiteSpace(name))
                return;

            PersonCheckableViewModel person = new PersonCheckableViewModel()
            {
                Name = name,
                IsChecked = true,
                HasArrow = false
            };
            ViewModel.AllPersons.Insert(0, person);
            // The new person goes into both AllPersons and the visible Persons list, so it shows
            // at once without refiltering and is still collected on going back.
            ViewModel.Persons.Insert(0, person);
            newParticipantEntry.Text = string.Empty;
            // Closing the add panel brings the search bar back, since its visibility is bound to
            // the inverse of IsAddParticipant.
            ViewModel.IsAddParticipant = false;
        }

        /// <summary>
        /// Выполнение поиска по списку участников
        /// </summary>
        /// <param name="sender">Объект, сгенерировавший событие</param>
        /// <param name="e">Параметры события</param>
        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // The text is set here before filtering, so MakeFilteredPersons reads the new value
            // rather than waiting for the binding.
            ViewModel.SearchText = e.NewTextValue;
            ViewModel.MakeFilteredPersons();
        }

        /// <summary>
        /// Нажатие кнопки "Done" в строке поиска 
        /// </summary>
        /// <param name="sender">Объект, сгенерировавший событие</param>
        /// <param name="e">Параметры события</param>
        private void OnSearchDone(object sender, EventArgs e)
        {
            ViewModel.MakeFilteredPersons();
        }

        /// <summary>
        /// Обновление списка участников
        /// </summary>
        /// <param name="sender">Объект, сгенерировавший событие</param>
        /// <param name="e">Параметры события</param>
        private void OnRefreshPersons(object sender, EventArgs e)
        {
            personsListView.IsRefreshing = false;

        }

        /// <summary>
        /// Переключение галочек для выделения участников
        /// </summary>
        /// <param name="sender">Объект, сгенерировавший событие</param>
        /// <param name="e">Параметры события</param>
        private void OnPersonSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var person = e.SelectedItem as PersonCheckableViewModel;
            if (person == null)
                return;

            person.IsChecked = !person.IsChecked;
            // Clearing the selection lets a second tap on the same row raise ItemSelected again,
            // so the row can be toggled back. Setting it to null re-enters this handler with a
            // null item, which the check above ignores.
            personsListView.SelectedItem = null;
        }

        #endregion Event Handlers
    }
}
