using System;

using LorsaLio;
using LorsaLio.SoundPlayer;

using HHDApp.Devices;

namespace HHDApp.Trial
{
    /// <summary>
    /// Performs trial execution using an actual HHD.
    /// </summary>
    public class TrialRunActualViewModel : TrialRunBaseViewModel
    {
        #region Constructors

        /// <summary>
        /// DI constructor.
        /// </summary>
        public TrialRunActualViewModel()
        {                                    
            // play sound to cancel out sound from shutter click.
            ApplicationHelpers.PlaySound(SoundType.Initialize);
        }

        #endregion Constructors

        #region Public Instance Properties

        public HandHeldDynamometerViewModel HHDDevice => DeviceManager.Instance.HandHeldDynamometer;

        #endregion Public Instance Properties

        #region Protected Instance Properties

        protected override bool IsSimulated => false;

        #endregion Protected Instance Properties

        #region Public Instance Methods

        /// <summary>
        /// Checks run in order and the first failure returns false, so only the first problem is
        /// reported; with showMessages false it checks silently.
        /// </summary>
        public bool VerifyReadyToRunTrial(bool showMessages = false)
        {
            if (TrialRunning)
            {
                if (showMessages)
                {
                    ApplicationHelpers.NotifyUser("Currently running a test");
                }

                return false;
            }

            // Device selection is checked before HHDDevice is read, so the later checks assume a
            // selected device.
            if (DeviceManager.Instance.HandHeldDynamometerManager.IsDeviceSelected == false)
            {
                if (showMessages)
                {
                    App.Current.MainPage.DisplayAlert("Not Connected", "Select your device by tapping \"Select\".", "OK");
                }

                return false;
            }

            if (HHDDevice.IsConnected == false)
            {
                if (showMessages)
                {
                    string message = "Tap \"Connect\" to connect to the last selected device or select a different device by going to \"Select Device\" in the menu accessible from the upper right corner.";
                    App.Current.MainPage.DisplayAlert("Not Connected", message, "OK");
                }

                return false;
            }

            // Trials are refused until the app and device settings have been compared.
            if (HHDDevice.SettingComparisonCompleted == false)
            {
                if (showMessages)
                {
                    ApplicationHelpers.NotifyUser("Setting comparison not completed.");
                }

                return false;
            }

            if (HHDDevice.IsZeroing)
            {
                if (showMessages)
                {
                    ApplicationHelpers.NotifyUser("Currently obtaining test zero");
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes a single trial.
        /// </summary>
        /// <param name="setting"></param>
        /// <param name="usesDynamometerButtons"></param>
        public void RunSingleTrial(Database.Models.HHDSettingOption setting, bool usesDynamometerButtons = false)
        {
            try
            {
                // Called without messages, so a trial that is not ready returns silently.
                if (VerifyReadyToRunTrial() == false)
                {
                    return;
                }

                // ensures we don't have more than one subcription to force received 
                HHDDevice.ForceReceived -= HhdDeviceForceReceived;
                // Removing first keeps repeated runs from stacking handlers, which would feed
                // every force reading in more than once.
                HHDDevice.ForceReceived += HhdDeviceForceReceived;

                // InitializeTrial sets TrialRunning to true, so the readiness check must come
                // before it or it would always fail.
                InitializeTrial(setting);

                // prevents occasional out of memory exceptions on Android.
                GC.Collect();

                // Restored to false in StopDeviceStream.
                HHDDevice.ShouldSkipBatteryCheck = true;

                // With dynamometer buttons the stream is started from the device, so the app does
                // not start it.
                if (usesDynamometerButtons == false)
                {
                    HHDDevice.StartDataStream();
                }
            }
            catch (Exception ex)
            {
                // Exceptions the helper does not handle are rethrown with their original stack.
                if (DranoNex.ApplicationHelpersLocal.HandleException(ex) == false)
                {
                    throw;
                }
            }
        }

        public void RunAutoTrial(Database.Models.HHDSettingOption setting, bool isFirstTrial)
        {
            try
            {
                if (VerifyReadyToRunTrial() == false)
                {
                    return;
                }

                // ensures we don't have more than one subcription to force received 
                HHDDevice.ForceReceived -= HhdDeviceForceReceived;
                HHDDevice.ForceReceived += HhdDeviceForceReceived;

                // Every trial after the first gets the 2 second delay in which incoming force
                // readings are ignored.
                InitializeTrial(setting, !isFirstTrial);

                // prevents occasional out of memory exceptions on Android.
                GC.Collect();
            }
            catch (Exception ex)
            {
                if (DranoNex.ApplicationHelpersLocal.HandleException(ex) == false)
                {
                    throw;
                }
            }
        }

        #endregion Public Instance Methods

        #region Protected Instance Methods

        /// <summary>
        /// HHDDevice can be null here when no device is present, so the stream is stopped only if
        /// it exists. The force handler is released with the stream; the next run adds it again.
        /// </summary>
        protected override void StopDeviceStream()
        {
            if (HHDDevice != null)
            {
                HHDDevice.ForceReceived -= HhdDeviceForceReceived;
                HHDDevice.StopDataStream();
                HHDDevice.ShouldSkipBatteryCheck = false;
            }
        }

        #endregion Protected Instance Methods

        #region Private Instance Methods

        private void HhdDeviceForceReceived(object sender, double e)
        {
            // Samples are timestamped on arrival, not with a device time, so timing follows the
            // phone clock.
            HandleNextForceReceived(e, DateTime.Now);
        }

        #endregion Private Instance Methods
    }
}
