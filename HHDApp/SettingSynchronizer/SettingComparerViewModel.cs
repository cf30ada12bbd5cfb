/*
 * Builds a side-by-side comparison between a setting stored in the app and the device's setting
 * with the same number. The two receive handlers accept only payloads whose first byte matches
 * SettingNumber and pass them to CustomSettingInterpreter, which updates HardwareSetting. Once
 * AppSetting and HardwareSetting are both set, CreateCompareItems wraps each in a SettingViewModel
 * and appends one row per field, plus extra rows when either side enables a feature.
 * AreAppAndHardwareEqual summarises the rows, and the list height is derived from the row count.
 */
using System.Linq;
using System.Collections.ObjectModel;

using LorsaLio.AppStructure;

using HHDApp.Database.Models;
using HHDApp.SelectionHelpers;
using HHDApp.Devices.SettingInterpreters;
using HHDApp.Pages.SettingPage;

using Xamarin.Essentials;

namespace HHDApp.SettingSynchronizer
{
    /// <summary>
    /// One instance serves one setting number, fixed at construction, and it ignores device traffic
    /// for any other setting.
    /// </summary>
    public class SettingComparerViewModel : BaseViewModel
    {
        #region Public Constructor

        public SettingComparerViewModel(int settingNumber)
        {
            SettingNumber = settingNumber;
        }

        #endregion Public Constructor

        #region Public Instance Properties

        /// <summary>
        /// Compared with byte 0 of each payload, which holds 0 to 255, so a number outside that
        /// range never matches and every payload is ignored.
        /// </summary>
        public int SettingNumber { get; }
        /// <summary>
        /// Filled in by the two receive handlers from device payloads, then read field by field in
        /// CreateCompareItems.
        /// </summary>
        public HHDSettingOption HardwareSetting { get; set; }
        /// <summary>
        /// Read without null checks by both warning properties and CreateCompareItems, so it must
        /// be set before any of them is used.
        /// </summary>
        public HHDSettingOption AppSetting { get; set; }

        /// <summary>
        /// Starts as an empty collection, so CreateCompareItems can add to it without assigning a
        /// new one first.
        /// </summary>
        private ObservableCollection<SettingCompareItemViewModel> compareItems = new ObservableCollection<SettingCompareItemViewModel>();
        public ObservableCollection<SettingCompareItemViewModel> CompareItems
        {
            get => compareItems;
            set => SetProperty(ref compareItems, value);
        }

        /// <summary>
        /// True when the list is empty.
        /// </summary>
        public bool AreAppAndHardwareEqual => CompareItems.Any(item => item.AreAppAndHardwareEqual == false) == false;

        /// <summary>
        /// Worked values: a duration of 12 warns, exactly 10 does not, and a missing duration never
        /// warns.
        /// </summary>
        public bool WarnWhenSendingDuration
        {
            get
            {
                // Durations above 10 get a warning before they are sent to the device.
                if (AppSetting.TestDuration != null)
                {
                    if (AppSetting.TestDuration.Value > 10)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// A cadence is checked only while the metronome is on: 72 bpm warns, 60.00005 bpm does
        /// not, and a missing cadence never warns.
        /// </summary>
        public bool WarnWhenSendingCadence
        {
            get
            {
                if (LorsaLio.Data.DataHelpers.BoolForInt(AppSetting.UsesMetronome))
                {
                    if (AppSetting.MetronomeCadenceBpm != null)
                    {
                        // Any cadence other than 60 bpm, within 0.0001, gets a warning.
                        if (System.Math.Abs(AppSetting.MetronomeCadenceBpm.Value - 60) > 0.0001)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Rows take a fraction of screen height, a little taller on iOS.
        /// </summary>
        public double SettingListRowRelativeHeight => (DeviceInfo.Platform == DevicePlatform.iOS) ? 0.025 : 0.022;


        /// <summary>
        /// List height grows with row count, so it is raised again once the rows are built.
        /// </summary>
        public double SettingListViewRelativeHeight => 0.05 + (CompareItems.Count * SettingListRowRelativeHeight);
        #endregion Public Instance Properties

        #region Public Instance Methods

        /// <summary>
        /// Reads payload[0] before anything else, so an empty array throws an
        /// IndexOutOfRangeException here.
        /// </summary>
        public void HandleSettingNameReceived(byte[] payload)
        {
            // Payloads for other setting numbers are ignored; byte 0 holds the setting number.
            if (payload[0] != SettingNumber)
            {
                return;
            }

            // Copied into a local because C# cannot pass a property by ref, and the result is
            // written back after the call.
            HHDSettingOption nameReceived = HardwareSetting;
            // Passed by ref because the interpreter may replace the object.
            CustomSettingInterpreter.HandleSettingNameReceived(ref nameReceived, payload);
            HardwareSetting = nameReceived;
        }

        /// <summary>
        /// Uses the same filter and write-back as HandleSettingNameReceived, but with the
        /// interpreter for the full setting, and it updates the same HardwareSetting object.
        /// </summary>
        public void HandleSettingReceived(byte[] payload)
        {
            if (payload[0] != SettingNumber)
            {
                return;
            }

            HHDSettingOption settingReceived = HardwareSetting;
            CustomSettingInterpreter.HandleSettingReceived(ref settingReceived, payload);
            HardwareSetting = settingReceived;
        }

        /// <summary>
        /// Appends rows without clearing, so calling it twice duplicates them.
        /// </summary>
        public void CreateCompareItems()
        {
            // The wrappers supply the display strings for each row, while the raw settings are
            // still read below for the start type and the on/off flags.
            var appSetting = new SettingViewModel(AppSetting);
            var hardwareSetting = new SettingViewModel(HardwareSetting);

            CompareItems.Add(new SettingCompareItemViewModel("Name", appSetting.Name, hardwareSetting.Name));
            CompareItems.Add(new SettingCompareItemViewModel("Abbreviation", appSetting.Abbreviation, hardwareSetting.Abbreviation));
            CompareItems.Add(new SettingCompareItemViewModel("Start Type", appSetting.StartTypeString, hardwareSetting.StartTypeString));

            // Both sides are converted so that the conditional rows can test the app value and the
            // device value independently.
            StartTypeEnum appStartType = StartTypeEnumHelper.GetStartTypeForDatabaseString(AppSetting.StartType);
            StartTypeEnum hardwareStartType = StartTypeEnumHelper.GetStartTypeForDatabaseString(HardwareSetting.StartType);

            // Rows for a start type show if either side uses it, so a mismatch stays visible.
            if ((appStartType == StartTypeEnum.ForceThreshold) || (hardwareStartType == StartTypeEnum.ForceThreshold))
            {
                CompareItems.Add(new SettingCompareItemViewModel("Start Force", appSetting.StartingForceString, hardwareSetting.StartingForceString));
                CompareItems.Add(new SettingCompareItemViewModel("Auto Clear", appSetting.AutoClearString, hardwareSetting.AutoClearString));
            }

            if ((appStartType == StartTypeEnum.TimeDelay) || (hardwareStartType == StartTypeEnum.TimeDelay))
            {
                CompareItems.Add(new SettingCompareItemViewModel("Time Delay", appSetting.StartingDelayString, hardwareSetting.StartingDelayString));
            }
                        
            // Each row receives both sides as text, so non-string values are converted with
            // ToString.
            CompareItems.Add(new SettingCompareItemViewModel("Uses Stop Force", appSetting.UsesStopForce.ToString(), hardwareSetting.UsesStopForce.ToString()));

            // Shown when either side has the stop threshold on. For example, app off and device on
            // still adds a Stop Force row, so the mismatch can be seen.
            if (LorsaLio.Data.DataHelpers.BoolForInt(AppSetting.UsesStopForceThreshold) || LorsaLio.Data.DataHelpers.BoolForInt(HardwareSetting.UsesStopForceThreshold))
            {
                CompareItems.Add(new SettingCompareItemViewModel("Stop Force", appSetting.StoppingForceString, hardwareSetting.StoppingForceString));
            }

            CompareItems.Add(new SettingCompareItemViewModel("Uses Metronome", appSetting.UsesMetronome.ToString(), hardwareSetting.UsesMetronome.ToString()));

            // Same either-side rule as the stop force row, applied to the metronome cadence.
            if (LorsaLio.Data.DataHelpers.BoolForInt(AppSetting.UsesMetronome) || LorsaLio.Data.DataHelpers.BoolForInt(HardwareSetting.UsesMetronome))
            {
                CompareItems.Add(new SettingCompareItemViewModel("Metronome Cadence", appSetting.CadenceString, hardwareSetting.CadenceString));
            }
            
            CompareItems.Add(new SettingCompareItemViewModel("Uses Kilopascals", appSetting.UsesKilopascals.ToString(), hardwareSetting.UsesKilopascals.ToString()));
            CompareItems.Add(new SettingCompareItemViewModel("Test Duration", appSetting.TestDurationString, hardwareSetting.TestDurationString));

            // Display and button rows appear only when hardware-specific settings are turned on.
            if (Database.Repositories.AppSettingRepository.Instance.EnableHardwareSpecificSettings == true)
            {
                // Display rows go through the helper so that each option is shown by its readable
                // name rather than its raw value.
                CompareItems.Add(CreateItemForDisplayOption("Display 1", appSetting.SelectedDisplayOne, hardwareSetting.SelectedDisplayOne));
                CompareItems.Add(CreateItemForDisplayOption("Display 2", appSetting.SelectedDisplayTwo, hardwareSetting.SelectedDisplayTwo));
                CompareItems.Add(CreateItemForDisplayOption("Display 3", appSetting.SelectedDisplayThree, hardwareSetting.SelectedDisplayThree));

                CompareItems.Add(new SettingCompareItemViewModel("Button Orientation", appSetting.SelectedButtonOrientation.ToString(), hardwareSetting.SelectedButtonOrientation.ToString()));
                CompareItems.Add(new SettingCompareItemViewModel("Sound Enabled", appSetting.SoundEnabled.ToString(), hardwareSetting.SoundEnabled.ToString()));
                CompareItems.Add(new SettingCompareItemViewModel("Peak Only", appSetting.PeakOnly.ToString(), hardwareSetting.PeakOnly.ToString()));
                CompareItems.Add(new SettingCompareItemViewModel("Arrow Function", appSetting.SelectedArrowFunction.ToString(), hardwareSetting.SelectedArrowFunction.ToString()));
            }

            // The row count has changed, so the list height is re-announced. Without this, the
            // view keeps the height it calculated for the earlier count.
            OnPropertyChanged(nameof(SettingListViewRelativeHeight));
        }

        /// <summary>
        /// Dereferences both picker items to read DisplayOption, so neither item may be null.
        /// </summary>
        private static SettingCompareItemViewModel CreateItemForDisplayOption(string name, DisplayOptionsPickerItem appItem, DisplayOptionsPickerItem hardwareItem)
        {
            string appValue = DisplayOptionsEnumHelper.GetHumanReadableStringForDisplayOption(appItem.DisplayOption);
            string hardwareValue = DisplayOptionsEnumHelper.GetHumanReadableStringForDisplayOption(hardwareItem.DisplayOption);
            return new SettingCompareItemViewModel(name, appValue, hardwareValue);
        }

        #endregion Public Instance Methods
    }
}
