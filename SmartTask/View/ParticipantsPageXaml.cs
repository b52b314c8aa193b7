/*
 * Declares the participants page, typed to its view model through the shared base page, and event
 * arguments carrying selected participants.
 */
using System;
using System.Collections.Generic;
using SmartTask.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartTask.View
{
	public class ParticipantsPageXaml : Common.Core.ViewModel.BaseContentPage<ParticipantsPageViewModel>
	{
		public ParticipantsPageXaml()
		{
		}
	}

	public class ParticipantsSelectEventArgs : EventArgs
	{
		/// <summary>
		/// Stays null when the parameterless constructor is used and nothing sets it.
		/// </summary>
		public List<string> Participants { get; set; }

		public ParticipantsSelectEventArgs()
		{
		}

		public ParticipantsSelectEventArgs(List<string> participants)
		{
			Participants = participants;
		}
	}
}
