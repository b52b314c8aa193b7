/*
 * Holds one task as a bindable row. FillTaskViewModel copies a TaskItem's fields, turns its status
 * marker and dates into display text, and picks colours and a priority icon, while the performer's
 * Contact supplies the avatar. The grid widths are computed on each read from the done, important
 * and attachment flags. The avatar path is awaited inside async void methods, so IconUrl can
 * arrive after construction. RefreshPhoto repeats that step later from the local database, keyed
 * by PerformerId.
 */
using System;
using Common.Core.ViewModel;
using SmartTask.Model;

using SmartTask.Helpers;
using Common.Core.Helpers;
using Xamarin.Forms;
using SmartTask.Properties;
using Common.Core.Model;
namespace SmartTask.ViewModel
{
	public class TaskViewModel:BaseViewModel
	{


		/// <summary>
		/// Leaves every property at its default until FillTaskViewModel or the setters fill it.
		/// </summary>
		public TaskViewModel()
		{
		}

		public TaskViewModel(TaskItem task, Contact contact)
		{
			FillTaskViewModel (task, contact);
		}

		public int Id {
			get {
				return _id;
			}
			set {
				SetPropertyChanged (ref _id, value);
			}
		}

		public string Arso {
			get {
				return _arso;
			}
			set {
				SetPropertyChanged (ref _arso, value);
			}
		}

		public string KeyValue {
			get {
				return _keyValue;
			}
			set {
				SetPropertyChanged (ref _keyValue, value);
			}
		}

		public string KidCopy {
			get {
				return _kidCopy;
			}
			set {
				SetPropertyChanged (ref _kidCopy, value);
			}
		}

		public string Performer {
			get {
				return _performer;
			}
			set {
				SetPropertyChanged (ref _performer, value);
			}
		}

		public string PerformerId {
			get {
				return _performerId;
			}
			set {
				SetPropertyChanged (ref _performerId, value);
			}
		}

		public string Declarer {
			get {
				return _declarer;
			}
			set {
				SetPropertyChanged (ref _declarer, value);
			}
		}

		public string DeclarerName {
			get {
				return _declarerName;
			}
			set {
				SetPropertyChanged (ref _declarerName, value);
			}
		}
		public string DeclarerId {
			get {
				return _declarerId;
			}
			set {
				SetPropertyChanged (ref _declarerId, value);
			}
		}
		public string IconUrl {
			get {
				return _iconUrl;
			}
			set {
				SetPropertyChanged (ref _iconUrl, value);
			}
		}

		public string ShortDescription {
			get {
				return _shortDescription;
			}
			set {
				SetPropertyChanged (ref _shortDescription, value);
			}
		}

		public string DatePlan {
			get {
				return _datePlan;
			}
			set {
				SetPropertyChanged (ref _datePlan, value);
			}
		}

		public Xamarin.Forms.Color DatePlanColor {
			get {
				return _datePlanColor;
			}
			set
			{
				SetPropertyChanged (ref _datePlanColor, value);
			}
		}

		public bool IsImportant {
			get {
				return _isImportant;
			}
			set {
				SetPropertyChanged (ref _isImportant, value);
			}
		}

		public bool IsDone {
			get {
				return _isDone;
			}
			set {
				SetPropertyChanged (ref _isDone, value);
			}
		}

		public bool IsCanceled {
			
			get {
				return _isCanceled;
			}

			set {
				SetPropertyChanged (ref _isCanceled, value);
			}
		}

		public bool HasAttachment {
			get {
				return _hasAttachment;
			}
			set {
				SetPropertyChanged (ref _hasAttachment, value);
			}
		}

		public Color BackgroundColor {
			get {
				return _backgroundColor;
			}
			set {
				SetPropertyChanged (ref _backgroundColor, value);
			}
		}

		public string PriorityIcon {
			get {
				return _priorityIcon;
			}
			set {
				SetPropertyChanged (ref _priorityIcon, value);
			}
		}


		public Color PerformerColor {
			get {
				return _performerColor;
			}
			set {
				SetPropertyChanged (ref _performerColor, value);
			}
		}

		public Color DescriptionColor {
			get {
				return _descriptionColor;
			}
			set {
				SetPropertyChanged (ref _descriptionColor, value);
			}
		}

		public string Status {
			get {
				return _status;
			}
			set {
				SetPropertyChanged (ref _status, value);
			}
		}

		public Color StatusColor {
			get {
				return _statusColor;
			}
			set {
				SetPropertyChanged (ref _statusColor, value);
			}
		}

		/// <summary>
		/// Width of the important marker column: 20 when IsImportant is true, otherwise 0, which
		/// collapses the column.
		/// </summary>
		public GridLength ImportantLength {
			get {
				return new GridLength (IsImportant ? 20 : 0);
			}
		}

		public GridLength AttachmentLength {
			get {
				return new GridLength (HasAttachment ? 20 : 0);
			}
		}

		public GridLength DoneMarkLength {
			get {
				return new GridLength (IsDone ? 15 : 0);
			}
		}

		public GridLength StatusLength {
			get {
				// On phones the status column sizes to its content; on other idioms it takes a
				// proportional share of the remaining width.
				return new GridLength(1, Device.Idiom == TargetIdiom.Phone ? GridUnitType.Auto : GridUnitType.Star);
			}
		}




		protected async void FillTaskViewModel(TaskItem task, Contact contact)
		{
			Id = task.Id;
			Arso = task.Arso;
			KeyValue = task.KeyValue;
			KidCopy = task.KidCopy;
			ShortDescription = task.Name;
			Performer = task.Performer;
			PerformerId = task.PerformerId;
			Declarer = task.Declarer;
			// Prefixes the declarer with the Resources.FromColon text and a space.
			DeclarerName = string.Format("{0} {1}", Resources.FromColon, task.Declarer);
			DeclarerId = task.DeclarerId;
			Status = StatusHelper.GetStatusString (task, false);
			// DateTime.MinValue marks an unset date. The actual date is used when it is set,
			// otherwise the planned one, and when both are unset DatePlan becomes an empty string.
			var datePlan = task.DateFact != DateTime.MinValue ? task.DateFact : task.DatePlan;
			DatePlan = datePlan != DateTime.MinValue ? datePlan.ToString ("dd.MM.yyyy HH:mm") : string.Empty;

			// Status markers: '+' means done and '-' means canceled; any other value leaves both
			// flags false.
			IsDone = task.Status == "+";
			IsCanceled = task.Status == "-";
			// Canceled rows get a fixed grey palette. Other rows get a white background and a date
			// colour from DateHelper that depends on the date and on whether the task is done.
			if (IsCanceled) {
				BackgroundColor = Color.FromHex ("#7FE8E8E8");
				PriorityIcon = "prioritet_gray.png";
				DescriptionColor = DatePlanColor = Color.Silver;
				PerformerColor = Color.Silver;
				StatusColor = Color.FromHex ("#4E4E4E");
			} else {
				BackgroundColor = Color.White;
				PriorityIcon = "prioritet_green.png";
				DescriptionColor = Color.FromHex ("#4E4E4E");
				PerformerColor = Color.FromHex ("#848484");
				DatePlanColor = DateHelper.GetDateColor (datePlan, IsDone);
				StatusColor = Color.FromHex ("#848484");
			}
			// Any positive priority, such as 2, marks the row important. HasOrig counts as an
			// attachment only when it equals 1.
			IsImportant = task.Priority > 0;
			HasAttachment = task.HasOrig == 1;
			// IconUrl has no getter fallback in this class, so the silhouette is assigned here
			// when the contact is null or has no photo name.
			IconUrl = string.IsNullOrEmpty (contact?.PhotoName) ? "siluet.png" : await ContactHelper.GetPhotoPath (contact);
		}

		public async void RefreshPhoto()
		{
			// Re-reads the performer's contact so that a photo saved to the local database after
			// the row was built is picked up.
			var contact = await LocalDatabase.Instance.GetContactAsync (this.PerformerId);
			IconUrl = string.IsNullOrEmpty (contact?.PhotoName) ? "siluet.png" : await ContactHelper.GetPhotoPath (contact);
		}

		private int _id;
		private string _arso;
		private string _keyValue;
		private string _kidCopy;
		private string _performer;
		private string _performerId;
		private string _declarer;
		private string _declarerName;
		private string _declarerId;
		private string _iconUrl;
		private string _shortDescription;
		private string _datePlan;
		private Color _datePlanColor;

		private bool _isImportant;
		private bool _isDone;
		private bool _isCanceled;
		private bool _hasAttachment;
		private Color _backgroundColor;
		private string _priorityIcon;
		private Color _performerColor;
		private Color _descriptionColor;
		private string _status;
		private Color _statusColor;
	}
}
