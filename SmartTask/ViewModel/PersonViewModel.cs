/*
 * Wraps a contact or task participant as a bindable list row that holds a user id, display name
 * and photo path. Every constructor first runs the parameterless one, so each row starts
 * highlighted and with an arrow. The photo path is awaited inside an async void helper, so IconUrl
 * can be filled after the constructor has returned.
 */
using System;
using Common.Core.ViewModel;
using Common.Core.Model;
using SmartTask.Helpers;
using Common.Core.Helpers;
using SmartTask.Model;
namespace SmartTask.ViewModel
{
	public class PersonViewModel:BaseViewModel
	{
		public PersonViewModel()
		{
			IsHighlighted = true;
			HasArrow = true;
		}

		public PersonViewModel(Contact contact):this()
		{
			if(contact != null)
			{
				fillWithContact (contact);
			}
		}

		public PersonViewModel(Contact contact, int count) : this(contact)
		{
			this.Count = count;
		}

		public PersonViewModel(Participant participant):this()
		{
			// A participant without a user id gets only its UserFio as the name, with no database
			// lookup; UserId and IconUrl stay unset.
			if (string.IsNullOrEmpty (participant.UserId)) {
				Name = participant.UserFio;
				return;
			}
			// Blocks on the asynchronous local lookup so that the id and name are filled before
			// the constructor returns.
			var contact = AsyncHelpers.RunSync(() => LocalDatabase.Instance.GetContactAsync(participant.UserId));	
			if (contact != null) {
				fillWithContact (contact);
			}
		}

		public string UserId
		{
			get{
				return _userId;
			}
			set{
				SetPropertyChanged (ref _userId, value);
			}
		}
		public string Name
		{
			get{
				return _name;
			}
			set{
				SetPropertyChanged (ref _name, value);
			}
		}
		public string IconUrl
		{
			get{
				// Falls back to the silhouette image while no path is set, for example before the
				// photo lookup finishes.
				return !string.IsNullOrEmpty (_iconUrl) ? _iconUrl : "siluet.png";
			}
			set
			{
				SetPropertyChanged (ref _iconUrl, value);
			}
		}
		public int Count
		{
			get{
				return _count;
			}
			set{
				SetPropertyChanged (ref _count, value);
				// Keeps HasCount in step with the count: 3 shows it, while 0 or any negative value
				// hides it.
				HasCount = Count > 0;
			}
		}

		public bool HasCount {
			get {
				return _hasCount;
			}
			set {
				SetPropertyChanged (ref _hasCount, value);
			}
		}
		public bool IsHighlighted
		{
			get{
				return _isHighlighted;
			}
			set{
				SetPropertyChanged (ref _isHighlighted, value);
			}
		}

		public bool HasArrow
		{
			get{
				return _hasArrow;
			}
			set{
				SetPropertyChanged (ref _hasArrow, value);
			}
		}

		private async void fillWithContact(Contact contact)
		{
			UserId = contact.UserId;
			// A contact with an empty name is shown by its user id instead.
			Name = string.IsNullOrEmpty (contact.Name) ? contact.UserId : contact.Name;
			IconUrl = string.IsNullOrEmpty (contact.PhotoName) ? "siluet.png" : await ContactHelper.GetPhotoPath(contact);
		}

		private string _userId;
		private string _name;
		private string _iconUrl;
		private int _count;
		private bool _hasCount;
		private bool _isHighlighted;
		private bool _hasArrow;
	}

}
