/*
 * Holds the password page state: a protection flag read from the repository, the bound text
 * entries, and flags that show or hide the change and reset control groups. Each command returns
 * early when CheckForMultiplePresses, keyed by the page name with a 1000 ms argument, returns
 * true; otherwise it calls the singleton repository and copies its answers into bound properties.
 * The page's swipe handler reveals the reset group through HandleResetPasswordSwipe. Exceptions in
 * every command body go to the shared handler and are rethrown only when it returns false.
 */
using System;
using System.Windows.Input;
using LorsaLio;
using LorsaLio.AppStructure;
using HHDApp.Database.Repositories;
using HHDApp.DranoNex;
using Xamarin.Forms;

namespace HHDApp.Pages.ManagePasswordPage
{
	/// <summary>
	/// Drives password enable, disable, change and reset; which controls show depends on the flags
	/// below.
	/// </summary>
	public class ManagePasswordViewModel : BaseViewModel
	{
		#region Constructor
		public ManagePasswordViewModel()
		{
			// The flag starts from the repository's answer rather than a default, so the enable
			// and disable controls reflect stored state when the page opens.
			PasswordProtectionEnabled = PasswordSettingRepository.Instance.RetrievePasswordProtectionEnabled();
			EnablePasswordProtectionCommand = new Command((exec) =>
			{
				try
				{
					// All seven commands pass the same key and interval, so whatever press window
					// the check keeps is shared among them.
					if (ApplicationHelpers.CheckForMultiplePresses(nameof(ManagePasswordPage), 1000))
						return;
					// After enabling, the stored password is read back as the default and shown in
					// the alert, and its text is unhidden so the user can see it.
					PasswordSettingRepository.Instance.EnableAndResetPassword();
					// The flag is read back from the repository rather than set to true, so it
					// reflects what was actually stored.
					PasswordProtectionEnabled = PasswordSettingRepository.Instance.RetrievePasswordProtectionEnabled();
					CurrentPassword = PasswordSettingRepository.Instance.RetrievePasswordIfDefault();
					ShowChangePasswordControls = true;
					// The alert is not awaited, so HideCurrentPasswordText is set right after
					// while the alert is still open.
					Application.Current.MainPage.DisplayAlert("Password Enabled", $"Password has been set to \"{CurrentPassword}\". Daldaza Instrument recommends changing the password and keeping record of it for future use.", "OK");
					HideCurrentPasswordText = false;
				}
				catch (Exception ex)
				{
					if (!ApplicationHelpersLocal.HandleException(ex, true))
						throw;
				}
			});
			DisablePasswordProtectionCommand = new Command((exec) =>
			{
				try
				{
					if (ApplicationHelpers.CheckForMultiplePresses(nameof(ManagePasswordPage), 1000))
						return;
					// Disabling requires the current password; on a wrong entry the protection
					// flag is left as it was.
					var isCorrectPassword = PasswordSettingRepository.Instance.DisablePassword(CurrentPassword);
					if (isCorrectPassword)
					{
						PasswordProtectionEnabled = PasswordSettingRepository.Instance.RetrievePasswordProtectionEnabled();
					}
					else
					{
						ApplicationHelpers.NotifyUser("Incorrect password entered.", false, false);
					}
				}
				catch (Exception ex)
				{
					if (!ApplicationHelpersLocal.HandleException(ex, true))
						throw;
				}
			});
			ChangePasswordCommand = new Command((exec) =>
			{
				try
				{
					if (ApplicationHelpers.CheckForMultiplePresses(nameof(ManagePasswordPage), 1000))
						return;
					// This only reveals the change controls; nothing is checked or stored until
					// SubmitPasswordCommand runs.
					ShowChangePasswordControls = true;
				}
				catch (Exception ex)
				{
					if (!ApplicationHelpersLocal.HandleException(ex, true))
						throw;
				}
			});
			SubmitPasswordCommand = new Command((exec) =>
			{
				try
				{
					if (ApplicationHelpers.CheckForMultiplePresses(nameof(ManagePasswordPage), 1000))
						return;
					// HandlePasswordSubmission is async void, so this call returns without waiting
					// for it, and exceptions raised inside it are not caught by this block.
					HandlePasswordSubmission();
				}
				catch (Exception ex)
				{
					if (!ApplicationHelpersLocal.HandleException(ex, true))
						throw;
				}
			});
			CancelPasswordChangeCommand = new Command((exec) =>
			{
				try
				{
					if (ApplicationHelpers.CheckForMultiplePresses(nameof(ManagePasswordPage), 1000))
						return;
					// The change group is hidden without clearing the typed entries, so reopening
					// it shows the earlier text.
					ShowChangePasswordControls = false;
				}
				catch (Exception ex)
				{
					if (!ApplicationHelpersLocal.HandleException(ex, true))
						throw;
				}
			});
			ResetPasswordCommand = new Command((exec) =>
			{
				try
				{
					if (ApplicationHelpers.CheckForMultiplePresses(nameof(ManagePasswordPage), 1000))
						return;
					// An empty reset entry is turned away before the repository is asked.
					if (string.IsNullOrEmpty(ResetPassword))
					{
						ApplicationHelpers.NotifyUser("Enter Reset Password and try again.", false, false);
						return;
					}
					// The repository decides whether the entered reset value is accepted; only its
					// boolean answer is used here.
					var resetSuccessful = PasswordSettingRepository.Instance.PerformPasswordReset(ResetPassword);
					if (resetSuccessful)
					{
						// A successful reset reopens the change controls showing the default
						// password, so the user can replace it at once.
						PasswordProtectionEnabled = PasswordSettingRepository.Instance.RetrievePasswordProtectionEnabled();
						CurrentPassword = PasswordSettingRepository.Instance.RetrievePasswordIfDefault();
						ShowChangePasswordControls = true;
						ShowResetPasswordControls = false;
						HideCurrentPasswordText = false;
						Application.Current.MainPage.DisplayAlert("Password Reset", $"Password has been reset to \"{CurrentPassword}\". Daldaza Instrument recommends changing the password and keeping record of it for future use.", "OK");
					}
					else
					{
						ApplicationHelpers.NotifyUser("Reset Password is incorrect.", false, false);
					}
				}
				catch (Exception ex)
				{
					if (!ApplicationHelpersLocal.HandleException(ex, true))
						throw;
				}
			});
			CancelPasswordResetCommand = new Command((exec) =>
			{
				try
				{
					if (ApplicationHelpers.CheckForMultiplePresses(nameof(ManagePasswordPage), 1000))
						return;
					// As when cancelling a change, the typed reset value stays in ResetPassword.
					ShowResetPasswordControls = false;
				}
				catch (Exception ex)
				{
					if (!ApplicationHelpersLocal.HandleException(ex, true))
						throw;
				}
			});
		}
		#endregion

		#region Fields
		private bool passwordProtectionEnabled;
		private bool showChangePasswordControls;
		private bool showResetPasswordControls;
		private string currentPassword;
		private string enterNewPassword;
		private string confirmNewPassword;
		private string resetPassword;
		/// <summary>
		/// This starts true; only the enable and reset commands set it to false, and nothing in
		/// this class sets it back.
		/// </summary>
		private bool hideCurrentPasswordText = true;
		#endregion

		#region Properties
		/// <summary>
		/// Each command is assigned once in the constructor; the private setters are not used
		/// anywhere else in this class.
		/// </summary>
		public ICommand EnablePasswordProtectionCommand { get; private set; }
		public ICommand DisablePasswordProtectionCommand { get; private set; }
		public ICommand ChangePasswordCommand { get; private set; }
		public ICommand CancelPasswordChangeCommand { get; private set; }
		public ICommand SubmitPasswordCommand { get; private set; }
		public ICommand ResetPasswordCommand { get; private set; }
		public ICommand CancelPasswordResetCommand { get; private set; }
		public bool PasswordProtectionEnabled { get => passwordProtectionEnabled; set => SetProperty(ref passwordProtectionEnabled, value); }
		public bool ShowChangePasswordControls { get => showChangePasswordControls; set => SetProperty(ref showChangePasswordControls, value); }
		public bool ShowResetPasswordControls { get => showResetPasswordControls; set => SetProperty(ref showResetPasswordControls, value); }
		public string CurrentPassword { get => currentPassword; set => SetProperty(ref currentPassword, value); }
		public string EnterNewPassword { get => enterNewPassword; set => SetProperty(ref enterNewPassword, value); }
		public string ConfirmNewPassword { get => confirmNewPassword; set => SetProperty(ref confirmNewPassword, value); }
		public string ResetPassword { get => resetPassword; set => SetProperty(ref resetPassword, value); }
		public bool HideCurrentPasswordText { get => hideCurrentPasswordText; set => SetProperty(ref hideCurrentPasswordText, value); }
		#endregion

		#region Methods
		/// <summary>
		/// Called from the page's corner-to-corner swipe; it only shows the reset controls.
		/// </summary>
		public void HandleResetPasswordSwipe()
		{
			ShowResetPasswordControls = true;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// The old password is checked first; a new and a confirming entry that match are then
		/// saved, and the page is popped.
		/// </summary>
		private async void HandlePasswordSubmission()
		{
			// After enable or reset, CurrentPassword already holds the value read back from the
			// repository, so the entry arrives pre-filled for this check.
			var isCorrect = PasswordSettingRepository.Instance.IsPasswordCorrect(CurrentPassword);
			if (!isCorrect)
			{
				ApplicationHelpers.NotifyUser("Old Password Not Correct", false, false);
				return;
			}
			if (string.IsNullOrEmpty(EnterNewPassword))
			{
				ApplicationHelpers.NotifyUser("Please Enter New Password", false, false);
				return;
			}
			if (string.IsNullOrEmpty(ConfirmNewPassword))
			{
				ApplicationHelpers.NotifyUser("Please Confirm New Password", false, false);
				return;
			}
			// The comparison is ordinal string equality, so case and spaces count: "abc" and "abc
			// " do not match.
			if (EnterNewPassword != ConfirmNewPassword)
			{
				ApplicationHelpers.NotifyUser("Entered Passwords Do Not Match", false, false);
				return;
			}
			// Reached only when both entries are non-empty and equal.
			PasswordSettingRepository.Instance.UpdatePassword(EnterNewPassword);
			// The page is popped only on this success path; every failed check above leaves it
			// open.
			await Navigation.Pop(true);
		}
		#endregion
	}
}
