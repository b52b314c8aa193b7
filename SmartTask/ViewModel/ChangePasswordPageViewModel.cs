/*
 * Backs the change-password page. It exposes the three password fields, the current login read
 * from Settings, and a logo whose row height follows whether a logo is set. The ChangePassword
 * command calls AttemptToChangePass. That method checks the fields on the device first, showing a
 * toast and returning false on failure. Only then does it call ChangePasswordHelper inside a Busy
 * scope and report whether the server result was a success.
 */
using System;
using Xamarin.Forms;
using Common.Core;
using Common.Core.ViewModel;
using Common.Core.WebService;
using Acr.UserDialogs;
using SmartTask.Helpers;
using System.Threading.Tasks;
using Common.Core.Helpers;
using SmartTask.Properties;
using Settings = SmartTask.Helpers.Settings;

namespace SmartTask.ViewModel
{
	public class ChangePasswordPageViewModel : BaseViewModel
	{
		string _logoImage;
		GridLength _logoImageHeight;
		string _oldPassword;
		string _newPassword;
		string _confirmPassword;

		public ChangePasswordPageViewModel()
		{
			LogoImage = "logo_smarttask.png";
		}

		public string LogoImage
		{
			get { return _logoImage; }
			set
			{
				SetPropertyChanged(ref _logoImage, value);
				// The logo row is 150 units tall when LogoImage is set and collapses to 0 when it
				// is null or empty. The constructor sets a logo, so the row starts at 150.
				LogoImageHeight = string.IsNullOrEmpty(LogoImage) ? new GridLength(0f, GridUnitType.Absolute) : new GridLength(150f, GridUnitType.Absolute);
			}
		}
		public GridLength LogoImageHeight
		{
			get { return _logoImageHeight; }
			set { SetPropertyChanged(ref _logoImageHeight, value); }
		}

		public string OldPassword
		{
			get { return _oldPassword; }
			set { SetPropertyChanged(ref _oldPassword, value); }
		}
		public string NewPassword
		{
			get { return _newPassword; }
			set { SetPropertyChanged(ref _newPassword, value); }
		}
		public string ConfirmPassword
		{
			get { return _confirmPassword; }
			set { SetPropertyChanged(ref _confirmPassword, value); }
		}

		public string Login
		{
			// Read from Settings on every access instead of being stored in this object.
			get { return Settings.UserLogin; }
		}

		Command _changePassword;
		public Command ChangePassword
		{
			get
			{
				// Created once on first access and cached. It can execute only while the view
				// model is not busy.
				return _changePassword ?? (_changePassword = new Command(() =>
				{
					AttemptToChangePass();
				}, () =>
				{
					return IsNotBusy;
				}));
			}
		}

		public async Task<bool> AttemptToChangePass()
		{
			// Whitespace-only input counts as empty. All three fields are checked before the match
			// check, so an empty field is reported first.
			if (string.IsNullOrWhiteSpace(OldPassword) || string.IsNullOrWhiteSpace(NewPassword) || string.IsNullOrWhiteSpace(ConfirmPassword))
			{
				UserDialogs.Instance.Toast(Resources.YouMustFillAllFields);
				return false;
			}
			// An exact, case-sensitive string comparison.
			if (NewPassword != ConfirmPassword)
			{
				UserDialogs.Instance.Toast(Resources.PasswordsDoNotMatch);
				return false;
			}
			ChangePasswordInfo changedPasswordInfo = null;
			// The Busy scope covers only the server call, so the validation failures above never
			// mark the view model busy.
			using (new Busy(this))
			{
				changedPasswordInfo = await ChangePasswordHelper.ChangePasssword(OldPassword, NewPassword, Settings.RememberMe);
			}
			// Returns true only when the helper gave back a non-null result whose Success flag is
			// set.
			return changedPasswordInfo != null && changedPasswordInfo.Success;
		}
	}
}
