/*
 * Implements the callback interface that the device communication library calls into, passing
 * permission requests, exception handling, user messages and the end beep on to the app's own
 * helpers.
 */
using System.Threading.Tasks;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.SoundPlayer;
using ElroRia;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace HHDApp.Devices
{
	public class DevComCallbacks : ICallbackMethods
	{
		public async Task<bool> RequestPermission(Permissions.BasePermission permissionToRequest,
			string androidAlertHeader = "", string androidAlertMessage = "",
			string iOSAlertHeader = "", string iOSAlertMessage = "")
		{
			return await NavigationPageHelper.Instance.RequestPermission(permissionToRequest,
				androidAlertHeader, androidAlertMessage, iOSAlertHeader, iOSAlertMessage);
		}

		public bool HandleException(System.Exception e, bool shouldCrashApp = true)
		{
			// On an emulator a TargetInvocationException is reported as handled (true) and never
			// reaches the app-wide handler.
			if (AppMainPageHelper.RunningOnEmulator && e is System.Reflection.TargetInvocationException)
			{
				return true;
			}
			return DranoNex.ApplicationHelpersLocal.HandleException(e, shouldCrashApp);
		}

		public void ShowUserMessage(UserMessage message)
		{
			// Toast messages return early; anything else becomes an alert that is not awaited,
			// with the message as its title, an empty body and an OK button.
			if (message.ShowAsToastIfAvailable)
			{
				ApplicationHelpers.NotifyUser(message.Message, message.ShowLongToast);
				return;
			}
			Xamarin.Forms.Application.Current.MainPage.DisplayAlert(message.Message, string.Empty, "OK");
		}

		public void PlayEndBeepSound()
		{
			ApplicationHelpers.PlaySound(SoundType.EndBeep);
		}

		public string AppName => "DynoData";
	}
}
