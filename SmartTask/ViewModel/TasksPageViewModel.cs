/*
 * Extends the task list view model with a persons list (the saved members with their task counts)
 * and a toggle between showing persons and tasks. Persons are filled from the local contact cache,
 * refreshed through the contacts service, and have their counts reloaded for the current folder.
 * Both fill paths relabel the current user's entry with the localized "I" text.
 */
using System.Collections.Generic;
using SmartTask.Model;
using Common.Core.Tools;
using SmartTask.Repository;
using System.Linq;
using System.Threading.Tasks;
using Common.Core.Repository;
using System;
using Settings = SmartTask.Helpers.Settings;
using Xamarin.Forms;
using Common.Core.Model;
using Common.Core.Helpers;
using SmartTask.Properties;

namespace SmartTask.ViewModel
{
	public class TasksPageViewModel : TasksViewModel
	{
		private ObservableCollectionFast<PersonViewModel> _persons;
		private bool _isPersons;
		private GridLength _personsLength;
		private GridLength _tasksLength;

		public TasksPageViewModel()
		{
			IsPersons = true;
			Persons = new ObservableCollectionFast<PersonViewModel>();
		}

		public ObservableCollectionFast<PersonViewModel> Persons
		{
			get
			{
				return _persons;
			}
			set
			{
				SetPropertyChanged(ref _persons, value);
			}
		}

		public bool IsPersons
		{
			get { return _isPersons; }
			set
			{
				// Exactly one of the persons and tasks rows gets the star height, and the other
				// collapses to 0.
				SetPropertyChanged(ref _isPersons, value);
				PersonsLength = IsPersons ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);
				TasksLength = !IsPersons ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Absolute);
			}
		}

		public GridLength PersonsLength
		{
			get
			{
				return _personsLength;
			}
			set
			{
				SetPropertyChanged(ref _personsLength, value);
			}
		}

		public GridLength TasksLength
		{
			get
			{
				return _tasksLength;
			}
			set
			{
				SetPropertyChanged(ref _tasksLength, value);
			}
		}

		/// <summary>
		/// This is async void. It returns without touching Persons when no members are saved. A
		/// member missing from the cache gets a contact built from its id, and the member's count
		/// comes from settings.
		/// </summary>
		public async void FillCachedPersons()
		{
			var members = SmartTask.Helpers.Settings.Members;
			if (members == null || members.Count == 0)
			{
				return;
			}
            var persons = new ObservableCollectionFast<PersonViewModel>();
			foreach (var member in members)
			{
				var contact = await SmartTask.Helpers.LocalDatabase.Instance.GetContactAsync(member.UserId) ?? new Contact(member.UserId);
				var person = new PersonViewModel(contact, member.Count);
				if (member.UserId == Common.Core.Helpers.Settings.UserId)
				{
                    person.Name = Resources.I;
				}
				persons.Add(person);
			}
			Persons = new ObservableCollectionFast<PersonViewModel>(persons);
		}

		public async void RefreshPersons()
		{
			var members = SmartTask.Helpers.Settings.Members;
			var savedContacts = await SmartTask.Helpers.LocalDatabase.Instance.GetContactsAsync();
			// Each member is sent as its cached contact when that contact has a non-empty name,
			// and otherwise as a new contact built from its id. Reset is false.
			var contacts = await Common.Core.Repository.ContactsRepository.UpdateContacts((from member in members
																			   let cont = savedContacts.FirstOrDefault((m) => m.UserId == member.UserId)
																			   select !string.IsNullOrEmpty(cont?.Name) ? cont : new Contact(member.UserId)).ToList(), false, true);
			// A null or empty result leaves Persons unchanged.
			if (contacts == null || contacts.Count == 0)
			{
				return;
			}
			foreach (var contact in contacts)
			{
				await SmartTask.Helpers.LocalDatabase.Instance.UpdateOrSaveContactAsync(contact);
			}

			// The cache is read again after saving, so persons reflect the stored records. A
			// member with no stored record gets null as its contact.
			var refreshedContacts = await SmartTask.Helpers.LocalDatabase.Instance.GetContactsAsync();
			var newPersons =
				(from member in members
				 let contact = refreshedContacts.FirstOrDefault((m) => m.UserId == member.UserId)
				 select new PersonViewModel(contact, member.Count)).ToList();

            var myUserPerson = newPersons.FirstOrDefault((p) => p.UserId == Common.Core.Helpers.Settings.UserId);
			if (myUserPerson != null)
			{
                myUserPerson.Name = Resources.I;
			}
			Persons = new ObservableCollectionFast<PersonViewModel>(newPersons);
		}

		public async Task RefreshCounts()
		{
			// Loads counts for every saved member in the current Folder.Code. Each count is
			// written into both the matching person and the matching saved member, so a later
			// FillCachedPersons shows the same numbers. Unmatched entries are skipped.
			var members = await MemberRepository.LoadTasksCount(new List<Member>(SmartTask.Helpers.Settings.Members), Folder.Code);
			foreach (var updatedMember in members)
			{
				var membItem = Persons.FirstOrDefault((p) => p.UserId == updatedMember.UserId);
				if (membItem != null)
				{
					membItem.Count = updatedMember.Count;
				}

				var item = SmartTask.Helpers.Settings.Members.FirstOrDefault((m) => m.UserId == updatedMember.UserId);
				if (item != null)
				{
					item.Count = updatedMember.Count;
				}
			}
		}

		protected override IEnumerable<TaskViewModel> GetViewModels(IEnumerable<TaskItem> tasks)
		{
			return base.GetViewModels(tasks);
		}
	}
}
