using Common.Core.Helpers;
using Common.Core.Model;
using Common.Core.Repository;
using Common.Core.Tools;
using Common.Core.ViewModel;
using SmartTask.Helpers;
using SmartTask.Model;
using SmartTask.Properties;
using SmartTask.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SmartTask.ViewModel
{
    /// <summary>
    /// The participants picker: the people PerformersPageViewModel offers for one performer, with
    /// check marks, plus participants typed in as free text.
    /// </summary>
    public class ParticipantsPageViewModel : BaseViewModel
    {
        ObservableCollectionFast<PersonCheckableViewModel> _allPersons;

        public ObservableCollectionFast<PersonCheckableViewModel> AllPersons
        {
            get { return _allPersons; }
            set { SetPropertyChanged(ref _allPersons, value); }
        }

        ObservableCollectionFast<PersonCheckableViewModel> _persons;

        public ObservableCollectionFast<PersonCheckableViewModel> Persons
        {
            get { return _persons; }
            set { SetPropertyChanged(ref _persons, value); }
        }

        string _searchText;

        public string SearchText
        {
            get { return _searchText; }
            set { SetPropertyChanged(ref _searchText, value); }
        }

        bool _noItems;

        public bool NoItems
        {
            get { return _noItems; }
            set { SetPropertyChanged(ref _noItems, value); }
        }

        bool _isAddParticipant;

        /// <summary>
        /// True while the panel for typing in a participant is shown instead of the search bar.
        /// </summary>
        public bool IsAddParticipant
        {
            get { return _isAddParticipant; }
            set { SetPropertyChanged(ref _isAddParticipant, value); }
        }

        /// <summary>
        /// The task's current participants; they come checked, and those with no user id are
        /// shown as free-text participants on top.
        /// </summary>
        public IEnumerable<Contact> PreCheckedParticipants { get; set; }

        public ParticipantsPageViewModel()
        {
            AllPersons = new ObservableCollectionFast<PersonCheckableViewModel>();
            Persons = new ObservableCollectionFast<PersonCheckableViewModel>();
        }

        public void MakeFilteredPersons()
        {
            if (SearchText == null)
                SearchText = "";

            Persons.Clear();
            if (!string.IsNullOrEmpty(SearchText))
            {
                foreach (var item in AllPersons)
                {
                    if ((item.Name ?? string.Empty).IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) != -1)
                        Persons.Add(item);
                }
            }
            else
                Persons.AddRangeTop(AllPersons);

            NoItems = Persons.Count == 0;
        }

        /// <summary>
        /// As PerformersPageViewModel.LoadMembers: cached participants are shown at once and then
        /// refreshed quietly; with an empty cache the refresh runs under a loading indicator.
        /// </summary>
        public async Task LoadMembers()
        {
            var members = SmartTask.Helpers.Settings.Participants;
            if (members != null && members.Count > 0)
            {
                var savedContacts = await LocalDatabase.Instance.GetContactsAsync();
                resetPersons(members, savedContacts);

                await refreshPersons(true);
            }
            else
                await Extensions.ExecuteWithLoading(refreshPersons(false), Resources.UsersLoading);
        }

        async Task refreshPersons(bool onlyUpdate)
        {
            var members = await MemberRepository.LoadTaskParticipants() ?? new List<Member>();
            SmartTask.Helpers.Settings.Participants = members;

            var savedContacts = await LocalDatabase.Instance.GetContactsAsync();
            var contacts = members.Select(member => new
                {
                    member = member,
                    contact = savedContacts.FirstOrDefault(m => m.UserId == member.UserId)
                })
                .Select(a => string.IsNullOrEmpty(a.contact?.Name) ? new Contact(a.member.UserId) : a.contact)
                .ToList();

            var downloadedMembers = await ContactsRepository.UpdateContacts(contacts, false, true);
            if (downloadedMembers?.Count == 0 && onlyUpdate)
                return;

            if (downloadedMembers != null)
                foreach (var downloadedMember in downloadedMembers)
                    await LocalDatabase.Instance.UpdateOrSaveContactAsync(downloadedMember);

            savedContacts = await LocalDatabase.Instance.GetContactsAsync();
            resetPersons(members, savedContacts);
        }

        /// <summary>
        /// Rebuilds the list of members sorted by name. The first build checks the pre-checked
        /// participants; later builds keep the check marks set so far. People who are not members
        /// (free-text participants, or pre-checked people the server no longer lists) go on top.
        /// </summary>
        void resetPersons(List<Member> members, List<Contact> savedContacts)
        {
            var isFirst = AllPersons.Count == 0;
            var memberIds = new HashSet<string>(members.Where(m => !string.IsNullOrEmpty(m.UserId)).Select(m => m.UserId));

            List<PersonCheckableViewModel> top;
            HashSet<string> checkedIds;
            if (isFirst)
            {
                var preChecked = (PreCheckedParticipants ?? Enumerable.Empty<Contact>()).ToList();
                checkedIds = new HashSet<string>(preChecked.Where(c => !string.IsNullOrEmpty(c.UserId)).Select(c => c.UserId));
                top = preChecked
                    .Where(c => string.IsNullOrEmpty(c.UserId) || !memberIds.Contains(c.UserId))
                    .Select(c => string.IsNullOrEmpty(c.UserId)
                        ? new PersonCheckableViewModel { Name = c.Name, HasArrow = false, IsChecked = true }
                        : new PersonCheckableViewModel(c) { HasArrow = false, IsChecked = true })
                    .ToList();
            }
            else
            {
                checkedIds = new HashSet<string>(AllPersons.Where(p => p.IsChecked && !string.IsNullOrEmpty(p.UserId)).Select(p => p.UserId));
                top = AllPersons.Where(p => string.IsNullOrEmpty(p.UserId) || !memberIds.Contains(p.UserId)).ToList();
            }

            var persons = memberIds
                .Select(id => new PersonCheckableViewModel(savedContacts.FirstOrDefault(c => c.UserId == id) ?? new Contact(id))
                {
                    HasArrow = false,
                    IsChecked = checkedIds.Contains(id)
                })
                .OrderBy(p => p.Name)
                .ToList();

            AllPersons = new ObservableCollectionFast<PersonCheckableViewModel>(top.Concat(persons));
            MakeFilteredPersons();
        }
    }
}
