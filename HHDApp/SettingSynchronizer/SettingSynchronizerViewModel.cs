/*
 * Backs a popup that lines up the app's stored custom settings against those read from the
 * hand-held dynamometer, one comparer per setting number. PopulateSettings hooks the device's name
 * and details events, clears the working list and asks the device for its settings, and the
 * handlers fill comparers keyed by payload[0]. It then attaches each stored setting to the
 * comparer with its number and publishes the list to SettingComparers and the static
 * HardwareSettings. On an emulator the device is skipped, and stored settings stand in for
 * hardware ones. The commands copy hardware settings into the database, send app settings to the
 * device, or close the popup.
 */
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.Devices.SettingInterpreters;
using HHDApp.DranoNex;
using HHDApp.Pages;
using OxyPlot;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace HHDApp.SettingSynchronizer
{
    public class SettingSynchronizerViewModel : LorsaLio.AppStructure.BaseViewModel
    {
        /// <summary>
        /// Comparers shown to the view; refilled only at the end of PopulateSettings so
        /// the UI never sees a half-filled list.
        /// </summary>
        private ObservableCollection<SettingComparerViewModel> settingComparers = new ObservableCollection<SettingComparerViewModel>();
        /// <summary>
        /// Working list shared by the event handlers and PopulateSettings:
        /// GetComparerForSettingNumber adds to it, Reset empties it, and its order becomes the
        /// display order.
        /// </summary>
        private List<SettingComparerViewModel> settingComparersDuringRetrieval = new List<SettingComparerViewModel>();

        public SettingSynchronizerViewModel()
        {
            // Copies each comparer's hardware setting over the stored setting with the same number
            // after a confirmation, then closes the popup; stored settings with no matching
            // hardware copy stay as they are.
            StoreHardwareSettingsCommand = new Command(
                async (exec) =>
                {
                    try
                    {
                        // A true result from CheckForMultiplePresses ends the command before any
                        // dialog or write.
                        if (LorsaLio.ApplicationHelpers.CheckForMultiplePresses(nameof(SettingSynchronizerPopup)))
                        {
                            return;
                        }

                        bool accepted = await App.Current.MainPage.DisplayAlert("Confirm Retrieve", "Settings in the App will be modified. Continue?", "Yes", "No");

                        if (!accepted)
                        {
                            return;
                        }

                        // Loaded once before the loop, so matching uses the rows as they were
                        // before any Save in this loop.
                        List<HHDSettingOption> hhdSettings = HHDSettingOptionRepository.Instance.GetAll().ToList();

                        foreach (SettingComparerViewModel comparer in SettingComparers)
                        {
                            HHDSettingOption settingToChange = hhdSettings.FirstOrDefault(s => comparer.HardwareSetting != null && s.SettingNumber == comparer.HardwareSetting.SettingNumber);
                            // A comparer without a hardware copy, or whose setting number no stored
                            // setting has, has no row to overwrite and is skipped.
                            if (settingToChange == null)
                            {
                                continue;
                            }

                            // Takes over the stored row's Id so Save updates that row rather than
                            // inserting a new one.
                            comparer.HardwareSetting.Id = settingToChange.Id;
                            HHDSettingOptionRepository.Instance.Save(comparer.HardwareSetting);
                        }

                        // Closes the popup only after every save; an exception from Save skips
                        // this and goes to the handler.
                        await Navigation.PopPopupAsync();
                    }
                    catch (Exception ex)
                    {
                        // HandleException decides the outcome; when it returns false the exception
                        // is rethrown from the async lambda.
                        if (!ApplicationHelpersLocal.HandleException(ex, shouldCrashApp: true))
                        {
                            throw;
                        }
                    }
                });

            // Sends every comparer's app setting to the device after up to three confirmations:
            // the send itself, then any setting flagged by WarnWhenSendingDuration, then any
            // flagged by WarnWhenSendingCadence. Declining any of them returns without sending.
            SendAppSettingsCommand = new Command(
                async (exec) =>
                {
                    // Tracks whether the busy popup is up, so the catch block knows whether to
                    // close it.
                    bool busyPopupShown = false;

                    try
                    {
                        Devices.HandHeldDynamometerViewModel hhdDevice = Devices.DeviceManager.Instance.HandHeldDynamometer;

                        // With no device model there is nothing to send to, so this returns before
                        // the press check and the dialogs.
                        if (hhdDevice == null)
                        {
                            return;
                        }

                        if (LorsaLio.ApplicationHelpers.CheckForMultiplePresses(nameof(SettingSynchronizerPopup)))
                        {
                            return;
                        }

                        bool accepted = await App.Current.MainPage.DisplayAlert("Confirm Send", "Settings on the Hardware will be modified. Continue?", "Yes", "No");

                        if (!accepted)
                        {
                            return;
                        }

                        if (SettingComparers.Any(comparer => comparer.WarnWhenSendingDuration))
                        {
                            accepted = await App.Current.MainPage.DisplayAlert("Unsendable Duration", "At least one setting has a duration greater than the maximum allowed by the hardware of 10 seconds. Do you wish to proceed, sending 10 seconds as the duration for these settings?", "Yes", "No");

                            if (!accepted)
                            {
                                return;
                            }
                        }

                        if (SettingComparers.Any(comparer => comparer.WarnWhenSendingCadence))
                        {
                            accepted = await App.Current.MainPage.DisplayAlert("Unsendable Cadence", "At least one setting that uses the metronome has a metronome cadence different from the cadence used by the hardware (60 BPM). Do you wish to proceed with sending the settings?", "Yes", "No");

                            if (!accepted)
                            {
                                return;
                            }
                        }

                        // Showing the busy popup is queued on the main thread and not awaited, so
                        // sending starts without waiting for the popup to appear.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.PushPopupAsync(new BusyPopup("Sending Settings"));
                        });
                        busyPopupShown = true;

                        // Settings go out one at a time in comparer order, each awaited; on the
                        // emulator only the payload is built and nothing is sent.
                        foreach (SettingComparerViewModel comparer in SettingComparers)
                        {
                            if (AppMainPageHelper.RunningOnEmulator)
                            {
                                CustomSettingInterpreter.CreatePayloadForSetting(comparer.AppSetting);
                            }
                            else
                            {
                                await hhdDevice.SendCustomSetting(comparer.AppSetting);
                            }
                        }

                        // Two pops: the busy popup first, then the synchronizer popup itself.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.PopPopupAsync();
                            await Navigation.PopPopupAsync();
                        });
                        busyPopupShown = false;
                    }
                    catch (Exception ex)
                    {
                        if (busyPopupShown)
                        {
                            // A failed send closes the busy popup, so this synchronizer popup can
                            // still be cancelled.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Navigation.PopPopupAsync();
                            });
                        }

                        if (!ApplicationHelpersLocal.HandleException(ex, shouldCrashApp: true))
                        {
                            throw;
                        }
                    }
                });

            CancelCommand = new Command(
                async (exec) =>
                {
                    try
                    {
                        if (LorsaLio.ApplicationHelpers.CheckForMultiplePresses(nameof(SettingSynchronizerPopup)))
                        {
                            return;
                        }

                        await Navigation.PopPopupAsync();
                    }
                    catch (Exception ex)
                    {
                        if (!ApplicationHelpersLocal.HandleException(ex, shouldCrashApp: true))
                        {
                            throw;
                        }
                    }
                });
        }

        public Devices.HandHeldDynamometerDeviceManager HHDManager => Devices.DeviceManager.Instance.HandHeldDynamometerManager;

        public ICommand StoreHardwareSettingsCommand { get; }
        public ICommand SendAppSettingsCommand { get; }
        public ICommand CancelCommand { get; }

        public ObservableCollection<SettingComparerViewModel> SettingComparers
        {
            get
            {
                return settingComparers;
            }

            set
            {
                SetProperty(ref settingComparers, value);
            }
        }

        /// <summary>
        /// True when no comparer reports a difference, which includes an empty list.
        /// </summary>
        public bool AreAppAndHardwareEqual => !SettingComparers.Any(comparer => !comparer.AreAppAndHardwareEqual);

        /// <summary>
        /// The first payload byte is the setting number; the name goes to the comparer for that
        /// number, which is created if none exists yet.
        /// </summary>
        public void HandleSettingNameReceived(object sender, byte[] payload)
        {
            int settingNumber = payload[0];

            SettingComparerViewModel comparer = GetComparerForSettingNumber(settingNumber);
            comparer.HandleSettingNameReceived(payload);
        }

        /// <summary>
        /// Same routing as the name handler, so a setting's name and details end up in one comparer
        /// whichever arrives first.
        /// </summary>
        public void HandleSettingDetailsReceived(object sender, byte[] payload)
        {
            int settingNumber = payload[0];

            SettingComparerViewModel comparer = GetComparerForSettingNumber(settingNumber);

            comparer.HandleSettingReceived(payload);
        }

        public async Task PopulateSettings()
        {
            // On an emulator a null device is allowed, since no device call is made below.
            Devices.HandHeldDynamometerViewModel hhdDevice = Devices.DeviceManager.Instance.HandHeldDynamometer;

            if (!AppMainPageHelper.RunningOnEmulator)
            {
                if (hhdDevice == null)
                {
                    return;
                }

                // Removing before adding keeps exactly one subscription to each event when
                // PopulateSettings runs again; removing a handler that is not attached does
                // nothing.
                hhdDevice.SettingNameReceived -= HandleSettingNameReceived;
                hhdDevice.SettingDetailsReceived -= HandleSettingDetailsReceived;
                hhdDevice.SettingNameReceived += HandleSettingNameReceived;
                hhdDevice.SettingDetailsReceived += HandleSettingDetailsReceived;
            }

            // Clears the working list after subscribing and before the retrieval request, dropping
            // comparers from an earlier run while the visible SettingComparers stays as it is
            // until the end.
            Reset();

            if (!AppMainPageHelper.RunningOnEmulator)
            {
                // Retrieval replies come in through the two handlers, which fill the working list.
                await hhdDevice.RetrieveCustomSettings();
            }

            List<HHDSettingOption> hhdSettings = HHDSettingOptionRepository.Instance.GetAll().ToList();

            if (AppMainPageHelper.RunningOnEmulator)
            {
                // Emulator only: each setting is paired with the next stored setting as its
                // hardware copy so the comparers show differences. The last one wraps to index 0.
                for (int i = 0; i < hhdSettings.Count; i++)
                {
                    HHDSettingOption setting = hhdSettings[i];

                    if (setting.SettingNumber.HasValue)
                    {
                        SettingComparerViewModel comparer = new SettingComparerViewModel(setting.SettingNumber.Value);

                        int nextIndex = i + 1;

                        if (nextIndex == hhdSettings.Count)
                        {
                            nextIndex = 0;
                        }

                        comparer.HardwareSetting = hhdSettings[nextIndex];

                        settingComparersDuringRetrieval.Add(comparer);
                    }
                }
            }

            // Each stored setting with a number becomes the AppSetting of the comparer for that
            // number; a number the hardware did not report gets a new comparer appended, and
            // settings without a number are left out.
            foreach (HHDSettingOption setting in hhdSettings)
            {
                if (setting.SettingNumber.HasValue)
                {
                    SettingComparerViewModel comparer = GetComparerForSettingNumber(setting.SettingNumber.Value);

                    comparer.AppSetting = setting;
                }
            }

            // The existing collection is cleared and refilled rather than replaced, so views bound
            // to it get change notifications on the same instance.
            SettingComparers.Clear();
            // The static HardwareSettings list is created on first use and then rebuilt in
            // comparer order, one entry per comparer.
            Devices.HandHeldDynamometerViewModel.HardwareSettings = Devices.HandHeldDynamometerViewModel.HardwareSettings ?? new List<HHDSettingOption>();
            Devices.HandHeldDynamometerViewModel.HardwareSettings.Clear();

            foreach (SettingComparerViewModel comparer in settingComparersDuringRetrieval)
            {
                Devices.HandHeldDynamometerViewModel.HardwareSettings.Add(comparer.HardwareSetting);

                // Compare items are built once both sides are attached, before the comparer
                // becomes visible.
                comparer.CreateCompareItems();
                SettingComparers.Add(comparer);
            }
        }

        /// <summary>
        /// Only the working list is cleared; SettingComparers keeps its items until
        /// PopulateSettings refills it.
        /// </summary>
        private void Reset()
        {
            settingComparersDuringRetrieval.Clear();
        }

        /// <summary>
        /// Get-or-create by setting number, so each number has at most one comparer in the working
        /// list. For example, a name payload starting with 3 creates comparer 3, the details
        /// payload for 3 reuses it, and the stored setting numbered 3 is attached to it.
        /// </summary>
        private SettingComparerViewModel GetComparerForSettingNumber(int settingNumber)
        {
            SettingComparerViewModel comparer = settingComparersDuringRetrieval.FirstOrDefault(item => item.SettingNumber == settingNumber);

            if (comparer == null)
            {
                comparer = new SettingComparerViewModel(settingNumber);
                settingComparersDuringRetrieval.Add(comparer);
            }

            return comparer;
        }
    }
}
