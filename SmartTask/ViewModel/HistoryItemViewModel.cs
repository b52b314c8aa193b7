/*
 * Holds one entry of a task's history for display: who made it, when, and the message. The record
 * constructor formats the date once into a string, so the view model keeps no DateTime.
 */
using Common.Core.ViewModel;
using SmartTask.Model;
using System;
using Xamarin.Forms;

namespace SmartTask.ViewModel
{
	public class HistoryItemViewModel : DetailViewModel
	{
		string _userId;
		string _userName;
		string _date;
		string _message;

		public HistoryItemViewModel()
		{
		}

		public HistoryItemViewModel(HistoryItem historyItem)
		{
			UserId = historyItem.UserId;
			UserName = historyItem.UserName;
			// Uses a two-digit year, "dd.MM.yy HH:mm". DateTime.MinValue means no date and becomes
			// an empty string.
			Date = historyItem.Date != DateTime.MinValue ? historyItem.Date.ToString("dd.MM.yy HH:mm") : string.Empty;
			Message = historyItem.Message;
		}

		public string UserId
		{
			get { return _userId; }
			set { SetPropertyChanged(ref _userId, value); }
		}

		public string UserName
		{
			get { return _userName; }
			set { SetPropertyChanged(ref _userName, value); }
		}

		public string Date
		{
			get { return _date; }
			set { SetPropertyChanged(ref _date, value); }
		}

		public string Message
		{
			get { return _message; }
			set { SetPropertyChanged(ref _message, value); }
		}
	}
}
