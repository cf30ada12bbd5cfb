namespace LorsaLio.NotificationService
{
    /// <summary>
    /// Short, non-blocking notices to the user; the platform decides how they appear.
    /// </summary>
    public interface INotificationService
    {
        /// <summary>
        /// This is the android and iOS version, for calling a local notification. On android it uses toasts and the native snackbar.
        /// On iOS the native notification UILocalNotification is used.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="longMessage"></param>
        /// <param name="useSnackbarOnAndroid"></param>
        void NotifyUser(string message, bool longMessage = false, bool useSnackbarOnAndroid = false);
    }
}
