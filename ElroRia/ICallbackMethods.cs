using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ElroRia
{
    /// <summary>
    /// What the device classes need from the app: permissions, exception handling, messages to the
    /// user, the end beep and the app's name.
    /// </summary>
    public interface ICallbackMethods
    {
        Task<bool> RequestPermission(Permissions.BasePermission permissionToRequest,
            string androidAlertHeader = "", string androidAlertMessage = "",
            string iOSAlertHeader = "", string iOSAlertMessage = "");

        /// <summary>
        /// Returns true when the exception was handled; callers rethrow it otherwise.
        /// </summary>
        bool HandleException(Exception e, bool shouldCrashApp = true);

        void ShowUserMessage(UserMessage message);

        void PlayEndBeepSound();

        string AppName { get; }
    }
}
