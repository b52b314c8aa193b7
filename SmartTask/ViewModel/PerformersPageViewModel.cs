/*
 * Holds the task participants for this page and filters them by a search text. LoadMembers shows
 * the participants cached in settings at once and then refreshes them from the server. With
 * nothing cached, it waits for the server under a loading indicator. Each refresh stores the
 * participant list in settings and updates local contacts from the server. It then rebuilds
 * AllPersons sorted by name and refilters it into Persons.
 */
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
    public class PerformersPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Full sorted list; Persons holds the subset matching SearchText.
        /// </summary>
        ObservableCollectionFast<PersonViewModel> _allPersons;

        public ObservableCollectionFast<PersonViewModel> AllPersons
        {
            get { return _allPersons; }
            set { SetPropertyChanged(ref _allPersons, value); }
        }

        ObservableCollectionFast<PersonViewModel> _persons;

        public ObservableCollectionFast<PersonViewModel> Persons
        {
            get { return _persons; }
            set { SetPropertyChanged(ref _persons, value); }
        }

        public string SearchText { get; set; }

        bool _noItems;

        public bool NoItems
        {
            get { return _noItems; }
            set { SetPropertyChanged(ref _noItems, value); }
        }

        public PerformersPageViewModel()
        {
            AllPersons = new ObservableCollectionFast<PersonViewModel>();
            Persons = new ObservableCollectionFast<PersonViewModel>();
        }

        /// <summary>
        /// Rebuilds Persons from AllPersons. An empty or null search copies everything; otherwise
        /// only names containing the text in any letter case are kept, so "ab" keeps both "Abc" and
        /// "xAB". NoItems flags an empty result.
        /// </summary>
        public void MakeFilteredPersons()
        {
            if (SearchText == null)
                SearchText = "";

            Persons.Clear();
            if (!string.IsNullOrEmpty(SearchText))
            {
                foreach (var item in AllPersons)
                {
                    if (string.IsNullOrEmpty(SearchText) || item.Name.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        Persons.Add(item);
                    }
                }
            }
            else
            {
                Persons.AddRangeTop(AllPersons);
            }

            NoItems = Persons.Count == 0;
        }

        public async Task LoadMembers()
        {
            var members = SmartTask.Helpers.Settings.Participants;
            if (members != null && members.Count > 0)
            {
                var savedContacts = await LocalDatabase.Instance.GetContactsAsync();
                // Contacts are matched by user id; a member without a saved contact passes null to
                // PersonViewModel.
                var allPersons = members.Select(member => new PersonViewModel(savedContacts.FirstOrDefault(m => m.UserId == member.UserId)) { HasArrow = false })
                    .ToList();
                AllPersons = new ObservableCollectionFast<PersonViewModel>(allPersons.OrderBy(p => p.Name));
                MakeFilteredPersons();

                // The cached list is already visible, so this refresh may stop early when nothing
                // new is downloaded.
                await refreshPersons(true);
            }
            else
                await Extensions.ExecuteWithLoading(refreshPersons(false), Resources.UsersLoading);
        }

        /// <summary>
        /// onlyUpdate true means a list is already shown, so an empty download leaves that list
        /// untouched.
        /// </summary>
        async Task refreshPersons(bool onlyUpdate = true)
        {
            // A failed load keeps the cached participants; with none cached it becomes an empty list.
            var members = await MemberRepository.LoadTaskParticipants() ?? SmartTask.Helpers.Settings.Participants ?? new List<Member>();
            SmartTask.Helpers.Settings.Participants = members;

            var savedContacts = await LocalDatabase.Instance.GetContactsAsync();
            // A saved contact without a name is replaced by a new Contact that holds just the
            // member's id.
            var contacts = members.Select(member => new
                {
                    member = member,
                    contact = savedContacts.FirstOrDefault(m => m.UserId == member.UserId)
                })
                .Select(a => string.IsNullOrEmpty(a.contact?.Name) ? new Contact(a.member.UserId) : a.contact)
                .ToList();

            var downloadedMembers = await ContactsRepository.UpdateContacts(contacts, false, true);

            // A null result skips this return, because null == 0 is false, and goes on to rebuild
            // from the local contacts.
            if (downloadedMembers?.Count == 0 && onlyUpdate)
                return;

            if (downloadedMembers != null)
                foreach (var downloadedMember in downloadedMembers)
                    await LocalDatabase.Instance.UpdateOrSaveContactAsync(downloadedMember);

            // Reread so the rebuilt rows see the contacts just saved.
            savedContacts = await LocalDatabase.Instance.GetContactsAsync();

            var allPersons = members.Select(usr => new PersonViewModel(savedContacts.FirstOrDefault(m => m.UserId == usr.UserId)) { HasArrow = false })
                .ToList();

            AllPersons = new ObservableCollectionFast<PersonViewModel>(allPersons.OrderBy(p => p.Name));

            MakeFilteredPersons();
        }
    }
}
