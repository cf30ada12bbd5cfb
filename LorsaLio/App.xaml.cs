using System;
using System.Runtime;
using System.Security.Cryptography.X509Certificates;
using LorsaLio.AppStructure;
using LorsaLio.SoundPlayer;
using LorsaLio.NotificationService;
using LorsaLio.ContactSupport;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LorsaLio
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }

    public class ApplicationHelpers
    {
        /// <summary>
        /// The sound player for the app
        /// </summary>
        private static IPlaySounds soundService;

        /// <summary>
        /// The notification service for the app
        /// </summary>
        private static INotificationService notificationService;

        /// <summary>
        /// Prefix for any error message shown to the user
        /// </summary>
        public static string ErrorMessagePrefix { get; set;}
	

        /// <summary>
        /// Handle any exceptions within the application through the support viewmodel.
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <param name="shouldCrashApp">If set to <c>true</c> the app will be reset when the user hits the support page.</param>
        /// <param name="applicationMessage">The message to display to the user.</param>
        /// <returns><c>True</c> if application recovered from exception, <c>false</c> otherwise.</returns>
        public static bool HandleException(Exception ex, bool shouldCrashApp = true, string applicationMessage="")
        {
            // The check compares the runtime type name as text, so it matches the Java error
            // without a compile-time reference to that type. That case becomes a short notice and
            // skips the support page.
            if (ex.GetType().ToString() == "Java.Lang.NoSuchMethodError")
            {
                ApplicationHelpers.NotifyUser("This operation is not supported for this device.");
                return true;
            }

            // Otherwise, bubble up to the support dialog
            ContactSupportViewModelException vm = new ContactSupportViewModelException(ex.ToString(), shouldCrashApp, applicationMessage);

            // Pushing the support page must happen on the UI thread, and callers may be on any
            // thread. The push is queued, so this method returns before the page is shown.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                NavigationPageHelper.Instance.MyNavigationPage.PushAsync(ViewFactory.CreatePage(vm));
            }
            );
            // Every path returns true, so callers that rethrow when this returns false never
            // rethrow.
            return true;
        }

        /// <summary>
        /// Notifies the user.
        /// </summary>
        /// <param name="notification">The notification.</param>
        public static void NotifyUser(string notification, bool longMessage = false, bool useSnackbarOnAndroid=false)
        {
            try
            {
                if (notificationService == null)
                {
                    notificationService = DependencyService.Get<INotificationService>();
                }
                notificationService.NotifyUser(notification, longMessage, useSnackbarOnAndroid);
            }
            catch (Exception e)
            {
                // Errors from the notice service itself go to the support page instead of escaping
                // to the caller.
                if (!HandleException(e)) throw;
            }
        }

        /// <summary>
        /// Keep track of when we last got a button press so that we can ignore
        /// any button hits under a certain milliseconds range.
        /// </summary>
        static DateTime lastButtonPressTime;

        /// <summary>
        /// Keep track of what the last pressed button was.
        /// </summary>
        static string lastButtonPressId;

        /// <summary>
        /// Returns true if user pressed the same button within 1 second (presumed to be an error)
        /// </summary>
        /// <param name="buttonId">Button identifier.</param>
        /// <param name="delayms">Milliseconds delay.</param>
        /// <returns><c>true</c>, if for multiple presses was checked, <c>false</c> otherwise.</returns>
        public static bool CheckForMultiplePresses(string buttonId = "default", int delayms = 1000)
        {
            bool retry = false;
            if (buttonId == lastButtonPressId)
            {
                // Only a repeat of the same id inside the window counts; a different id always
                // passes and becomes the new last press. Example: same id at 0 ms and 400 ms with
                // delayms 1000 gives true at 400 ms.
                retry = DateTime.Now - lastButtonPressTime < TimeSpan.FromMilliseconds(delayms);
            }
            // A rejected press leaves the stored time alone, so the window runs from the last
            // accepted press and steady rapid tapping is not extended by each tap.
            if (!retry)
            {
                // update last time that a button was pressed
                lastButtonPressTime = DateTime.Now;
                lastButtonPressId = buttonId;
            }
            return retry;
        }


        /// <summary>
        /// Play a precoded sound. Handle exception if not built
        /// </summary>
        /// <param name="soundType">Sound type.</param>
        /// <param name="androidOnMainThread">If set to <c>true</c> play on main thread.</param>
        /// <param name="volume">Volume (1-100)</param>
        /// <param name="duration">The duration only used for input click.</param>
        public static void PlaySound(SoundType soundType, bool androidOnMainThread=true, int volume=100, int? duration=null)
        {
            try
            {
                // The service is looked up once on first use and then kept in a static field for
                // all later calls.
                if (soundService == null)
                {
                    soundService = DependencyService.Get<IPlaySounds>();
                }

                // A duration given by the caller always wins. Beeps default to 1000 ms or 200 ms.
                // Input clicks and the initialize sound need no default.
                if (duration == null)
                {
                    switch (soundType)
                    {
                        case SoundType.StartBeep:
                        case SoundType.EndBeep:
                            duration = 1000;
                            break;
                        case SoundType.ShortBeep:
                            duration = 200;
                            break;
                    }
                }
                switch (soundType)
                {
                    case SoundType.StartBeep:
                        // Soft and high pitched
                        soundService.PlaySound("testStart.mp3", volume, duration.Value, true);
                        break;
                    case SoundType.EndBeep:
                        soundService.PlaySound("testEnd.wav", volume, duration.Value, true);
                        break;
                    case SoundType.ShortBeep:
                        soundService.PlaySound("testStart.mp3", volume, duration.Value, true);
                        break;
                    case SoundType.InputClick:
                        soundService.PlayInputClick();
                        break;
                    case SoundType.Initialize:
                        // First time you load a sound it can stutter...
                        // This gets it out of the way...should hear nothing
                        soundService.PlaySound("testStart.mp3", 0, 100, true);
                        break;
                }
            }
            catch (Exception e)
            {
                // As with notices, playback errors are shown on the support page rather than
                // thrown back to the caller.
                if (!HandleException(e)) throw;
            }
        }
    }
}
