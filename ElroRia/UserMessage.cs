namespace ElroRia
{
    /// <summary>
    /// A message for the user. It is shown as a toast where the platform has one (long when
    /// ShowLongToast); when it cannot be a toast it is shown otherwise, or dropped if
    /// IgnoreIfNotToast.
    /// </summary>
    public class UserMessage
    {
        public UserMessage(string message, bool showAsToastIfAvailable)
        {
            Message = message;
            ShowAsToastIfAvailable = showAsToastIfAvailable;
        }

        public string Message { get; }

        public bool ShowAsToastIfAvailable { get; }

        public bool ShowLongToast { get; set; }

        public bool IgnoreIfNotToast { get; set; }

        public UserMessageImage Image { get; set; }
    }
}
