using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.Devices;
using HHDApp.DranoNex;
using HHDApp.Pages.RunTrialPage;
using HHDApp.SelectionHelpers;
using LorsaLio.AppStructure;
using LorsaLio.Data;
using System;
using Xamarin.Forms;

namespace HHDApp.Trial
{
    /// <summary>
    /// Chooses single, auto-clear or hardware-button trial mode from the setting and drives the
    /// device and the trial runner.
    /// </summary>
    public class TrialManagerViewModel : BaseViewModel
    {
        #region Events

        /// <summary>
        /// fires when single, or all autoclear (down to min trials needed) tests are completed
        /// </summary>
        public event EventHandler TrialsCompleted;

        #endregion

        #region Constructors

        /// <summary>
        /// Stops any stream left running by an earlier screen before a new runner exists.
        /// </summary>
        public TrialManagerViewModel(RunTrialViewModel parentViewModel)
        {
            if (HHDDevice != null)
            {
                // safety precaution
                HHDDevice.StopDataStream();
            }

            TrialRunner = new TrialRunActualViewModel();
            this.parentViewModel = parentViewModel;

        }

		#endregion

        #region Constant Fields

        public const string HardwareButtonEmpty = "";
		public const string HardwareButtonStart = "Start";
		public const string HardwareButtonClear = "Clear";

		#endregion

		#region Member Fields

        TrialRunActualViewModel trialRunner;
        RunTrialViewModel parentViewModel;

		bool autoClear;
		bool autoClearRunning;

		bool usesDynamometerButtons;
		bool usesDynamometerButtonsRunning;

		string dynamometerButtonPressFunction;

		HHDSettingOption usedSetting;

        bool waitingToEnableStartButton;
        bool waitingToShowClearButton;

		#endregion

		#region Publically Used Properties

        /// <summary>
        /// Null when no dynamometer is connected, so callers check before use.
        /// </summary>
        public HandHeldDynamometerViewModel HHDDevice => DeviceManager.Instance.HandHeldDynamometer;

        public TrialRunActualViewModel TrialRunner
        {
            get => trialRunner;

            set => SetProperty(ref trialRunner, value, nameof(TrialRunner));
        }

        public bool AutoClear
        {
            get => autoClear;

            set
            {
                SetProperty(ref autoClear, value, nameof(AutoClear));
                OnPropertyChanged(nameof(ShowClearButton));
            }
        }

        public bool AutoClearRunning
        {
            get => autoClearRunning;

            set => SetProperty(ref autoClearRunning, value, nameof(AutoClearRunning));
        }

        public bool UsesDynamometerButtons
        {
            get => usesDynamometerButtons;

            set
            {
                SetProperty(ref usesDynamometerButtons, value, nameof(UsesDynamometerButtons));
                OnPropertyChanged(nameof(ShowClearButton));
            }
        }

        public bool UsesDynamometerButtonsRunning
        {
            get => usesDynamometerButtonsRunning;

            set => SetProperty(ref usesDynamometerButtonsRunning, value, nameof(UsesDynamometerButtonsRunning));
        }

        public string DynamometerButtonPressFunction
        {
            get => dynamometerButtonPressFunction;

            set
            {
                SetProperty(ref dynamometerButtonPressFunction, value, nameof(DynamometerButtonPressFunction));

                parentViewModel.RefreshButtonStates();
            }
        }

        // UI State

        public bool ShowClearButton => !AutoClear && !UsesDynamometerButtons;

        /// <summary>
        /// In auto-clear mode the runner stops between back-to-back trials, so the session flag is
        /// used instead.
        /// </summary>
        public bool Running
        {
            get
            {
                if (AutoClear)
                {
                    return AutoClearRunning;
                }
                else
                {
                    return TrialRunner.TrialRunning;
                }
            }
        }

        /// <summary>
        /// Auto-clear sessions are never reported as completed because they restart automatically.
        /// </summary>
        public bool Completed
        {
            get
            {
                if (AutoClear)
                {
                    return false;
                }
                else
                {
                    return TrialRunner.IsTrialCompleted;
                }
            }
        }

        #endregion

        #region Publically Used Methods

        /// <summary>
        /// Auto-clear only applies to force-threshold starts and hardware buttons only to
        /// time-delay starts; any other start type turns both off.
        /// </summary>
        public void HandleSettingChanged(HHDSettingOption newSetting)
        {
            if (newSetting == null)
            {
                return;
            }

			// stop any auto clear trials in case switching to different type
			StopAutoClearTrials(false);
			// and any dynamometer button session, which would otherwise keep waiting for Start
			// under the old setting
			if (UsesDynamometerButtonsRunning)
			{
				StopUsesDynamometerButtonsTrials();
			}
			switch (newSetting.StartType.GetStartTypeForDatabaseString())
			{
				case StartTypeEnum.ForceThreshold:
					AutoClear = newSetting.AutoClear.BoolForInt();
					UsesDynamometerButtons = false;
					break;
				case StartTypeEnum.TimeDelay:
					AutoClear = false;
					UsesDynamometerButtons = newSetting.UsesDynamometerButtons.BoolForInt();
					break;
				default:
					AutoClear = false;
					UsesDynamometerButtons = false;
					break;
			}

            TrialRunner?.HandleSettingChanged(newSetting);
        }

        /// <summary>
        /// async void: failures are caught here because the caller cannot observe them.
        /// </summary>
        public async void StartTrials(HHDMuscleGroupOption muscleGroup, HHDSettingOption setting)
        {
            try
            {
                if (muscleGroup == null || setting == null)
                {
                    return;
                }

                LastAppStateRepository.Instance.UpdateLastUsedItems(muscleGroup.Id, setting.Id);

                // can't start a new trial if the old one hasn't been cleared (ShowClear) or if there's nothing to run on
                if (TrialRunner.VerifyReadyToRunTrial(true) == false)
                {
                    return;
                }

                if (AutoClear)
                {
                    AutoClearRunning = true;
                    parentViewModel.RefreshButtonStates();

                    // since HHD is running all of the time, need to trick its battery check into thinking its not for a two different tests in a row aren't mistaken to think HHD rebooted in between
                    HHDDevice.ShouldSkipBatteryCheck = true;

                    // get this one running now, but components all need muscle group and setting (have to do before start test so they know what graph length to set; also have to scope so exists while we're in this thread)
                    HHDDevice.StartDataStream();

                    // Kept for the completion and start-button handlers, which rerun the trial
                    // with it.
                    usedSetting = setting;
                    this.TrialRunner.RunAutoTrial(setting, true);
                }
                else if (UsesDynamometerButtons)
                {
                    UsesDynamometerButtonsRunning = true;
                    parentViewModel.RefreshButtonStates();

                    // since HHD is running all of the time, need to trick its battery check into thinking its not for a two different tests in a row aren't mistaken to think HHD rebooted in between
                    HHDDevice.ShouldSkipBatteryCheck = true;

                    usedSetting = setting;

                    await StartListeningForDynamometerStartButton();
                }
                else
                {
                    TrialRunner.RunSingleTrial(setting, false);
                }

                return;
            }
            catch (Exception ex)
            {
                if (ApplicationHelpersLocal.HandleException(ex, true) == false)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Also used when the setting changes, with the beep turned off.
        /// </summary>
        public void StopAutoClearTrials(bool playEndBeep = true)
        {
            AutoClearRunning = false;
            parentViewModel.RefreshButtonStates();

            TrialRunner.AbortAutoClearTrial(playEndBeep);
            TrialRunner.ClearResults();

            if (HHDDevice != null)
            {
                HHDDevice.StopDataStream();

                // this makes no difference since we just stopped the HHD Data Stream above, but do it for consistency sake
                HHDDevice.ShouldSkipBatteryCheck = false;
            }
        }

        /// <summary>
        /// Setting the button function refreshes the parent's button states as well.
        /// </summary>
        public void StopUsesDynamometerButtonsTrials()
        {
            UsesDynamometerButtonsRunning = false;
            DynamometerButtonPressFunction = HardwareButtonEmpty;
            
            TrialRunner.AbortUsesDynamometerButtonsTrial();
            TrialRunner.ClearResults();

            if (HHDDevice != null)
            {
                HHDDevice.StopListeningForStartButtonPress();

                // this is not needed here since assuming this was called when finished, so HHD is still for this test, but do it for consistency sake
                HHDDevice.ShouldSkipBatteryCheck = false;
            }

            parentViewModel.RefreshButtonStates();
        }

        /// <summary>
        /// Handlers are removed before being added so repeated appearances never subscribe twice.
        /// </summary>
        public void HandlePageAppearing()
        {
            TrialRunner.TrialFinished -= TrialRunnerTrialCompleted;
            TrialRunner.TrialFinished += TrialRunnerTrialCompleted;

            TrialRunner.AutoClearTimedOut -= TrialRunnerAutoClearTimedOut;
            TrialRunner.AutoClearTimedOut += TrialRunnerAutoClearTimedOut;
            
            if (HHDDevice != null)
            {
                HHDDevice.StartButtonPressReceived -= HHDDeviceStartButtonPressReceived;
                HHDDevice.StartButtonPressReceived += HHDDeviceStartButtonPressReceived;

                HHDDevice.ClearButtonPressReceived -= HHDDeviceClearButtonPressReceived;
                HHDDevice.ClearButtonPressReceived += HHDDeviceClearButtonPressReceived;
            }
        }

        public void HandlePageDisappearing()
        {
            TrialRunner.TrialFinished -= TrialRunnerTrialCompleted;
            TrialRunner.AutoClearTimedOut -= TrialRunnerAutoClearTimedOut;
            if (HHDDevice != null)
            {
                HHDDevice.StartButtonPressReceived -= HHDDeviceStartButtonPressReceived;
                HHDDevice.ClearButtonPressReceived -= HHDDeviceClearButtonPressReceived;
            }
            
            TrialRunner.HandlePageDisappearing();
        }


        /// <summary>
        /// Button mode needs the device to listen for Start again after results are cleared.
        /// </summary>
        public async void HandleDeleteButton()
        {
            TrialRunner.ClearResults();

            // if using buttons, will want to display labels again
            if (this.UsesDynamometerButtons)
            {
                await StartListeningForDynamometerStartButton();
            }
        }

		#endregion

		#region Local Event Handlers

        /// <summary>
        /// Every finished trial is saved; auto-clear then starts the next one immediately and
        /// replaces the old data instead of appending.
        /// </summary>
        async void TrialRunnerTrialCompleted(object sender, EventArgs e)
        {
            parentViewModel.SaveResult();

            if (AutoClear)
            {
                this.TrialRunner.RunAutoTrial(usedSetting, isFirstTrial: false);
            }
            else
            {
                // signal that a single or autoclear test is done so if trying to switch menus parent can reset or ask them what they want to do
                TrialsCompleted?.Invoke(this, EventArgs.Empty);

				if (UsesDynamometerButtons)
				{
					await HHDDevice.StopDataStream();

					// Clear presses that arrive while the clear labels are being shown are ignored
					// through this flag.
					waitingToShowClearButton = true;
					await HHDDevice.ShowClearLabels();
					waitingToShowClearButton = false;

					DynamometerButtonPressFunction = HardwareButtonClear;
				}
            }
        }

		void HHDDeviceStartButtonPressReceived(object sender, EventArgs e)
		{
            if (UsesDynamometerButtons == false)
            {
                return;
            }

            DynamometerButtonPressFunction = TrialManagerViewModel.HardwareButtonEmpty;

			// no need to clear running (since only in running application) but need to get run trial going
			TrialRunner.RunSingleTrial(usedSetting, usesDynamometerButtons:true);
		}

		/// <summary>
		/// Acts only in button mode, after a completed trial, and when no re-arm is already in
		/// progress.
		/// </summary>
		async void HHDDeviceClearButtonPressReceived(object sender, EventArgs e)
		{
            if (waitingToShowClearButton)
            {
                // can ignore, its too soon
                return;
            }
            
            if (UsesDynamometerButtons == false)
            {
                return;
            }

            if (TrialRunner.IsTrialCompleted == false)
            {
                return;
            }

            if (waitingToEnableStartButton == true)
            {
                return;
            }

			// no need to clear running (since only in running application) but need to clear completed screen by resetting viewModel's for trial run, so it goes back into running mode
			TrialRunner.ClearResults();

            parentViewModel.RefreshButtonStates();

            if (waitingToEnableStartButton == false)
            {
                waitingToEnableStartButton = true;
                await StartListeningForDynamometerStartButton();
            }

            // in case two events get fired for the same button press, above will only get fired once, but this will get fired for each since its waiting for each
            waitingToEnableStartButton = false;
		}

        /// <summary>
        /// The Start label is set only after the device confirms it is listening.
        /// </summary>
        async System.Threading.Tasks.Task StartListeningForDynamometerStartButton()
        {
			await HHDDevice.StartListeningForStartButtonPress();

			DynamometerButtonPressFunction = HardwareButtonStart;
        }

        /// <summary>
        /// A timed-out auto-clear session stops trials and also disconnects the device.
        /// </summary>
        void TrialRunnerAutoClearTimedOut(object sender, EventArgs e)
        {
            this.StopAutoClearTrials();

            HHDDevice.DisconnectDevice();
        }

        #endregion
    }
}
