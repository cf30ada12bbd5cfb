/*
 * Settings screen whose view model loads the stored app settings into bindable properties for
 * force units, hardware-specific settings and legacy download. The save command checks the unit
 * selection first. If an HHD is connected and the unit changed, it asks whether to push the new
 * unit to the device. It then writes the three fields, re-rounds and saves every stored setting
 * option for the new unit, and pops the page. A validation failure or a declined prompt leaves the
 * page open with nothing saved.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.Data;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.Devices;
using HHDApp.Pages;
using HHDApp.SelectionHelpers;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using HHDApp.DranoNex;
using HHDApp.Database;

namespace HHDApp.Pages.AppSettingsPage
{
    public partial class AppSettingsPage :  NoNavigationContentPageHandleBackPress 
    {
		public AppSettingsPage () : base()
		{
			InitializeComponent ();
		}
	}

    /// <summary>
    /// Edits force units, hardware settings and legacy download; nothing is stored until saved, and
    /// going back asks for confirmation.
    /// </summary>
    public class AppSettingsViewModel : VerifyBackPressBaseViewModel
    {
        /// <summary>
        /// Null, or an item holding NotSelected, blocks saving.
        /// </summary>
        private ForceUnitsPickerItem selectedForceUnits;
        private bool enableHardwareSpecificSettings;
        private bool useLegacyDownload;

        public AppSettingsViewModel() : base(true, Color.Purple, Color.Orange)
        {
            var settings = AppSettingRepository.Instance.RetrieveSetting();
            // The unit is stored as a database string and is converted to the enum here. It is
            // converted back with GetDatabaseStringForForceUnits when saving.
            ForceUnitsEnum units = ForceUnitsEnumHelper.GetForceUnitsForDatabaseString(settings.ForceUnits);
            // NotSelected is not offered as an option, so it can only appear through the unit
            // loaded from storage.
            this.ForceUnitsOptions = new ObservableCollection<ForceUnitsPickerItem>()
            {
                new ForceUnitsPickerItem(false, ForceUnitsEnum.Pounds),
                new ForceUnitsPickerItem(false, ForceUnitsEnum.KilogramsForce),
                new ForceUnitsPickerItem(false, ForceUnitsEnum.Newtons),
            };
            // A new item rather than one from ForceUnitsOptions, so the picker matches it only if
            // the item type compares by value.
            this.SelectedForceUnits = new ForceUnitsPickerItem(false, units);
            // Both flags are stored as integers and are converted to booleans here and back with
            // IntForBool on save.
            this.EnableHardwareSpecificSettings = settings.EnableHardwareSpecificSettings.BoolForInt();
            this.UseLegacyDownload = settings.UseLegacyDownload.BoolForInt();
            // The page is popped only when the save returns true, so a failed validation or a
            // declined device prompt keeps the user on the page.
            this.SaveSettingCommand = new Command(async exec =>
            {
                try
                {
                    // A repeated press of the save button exits before anything is saved.
                    if (ApplicationHelpers.CheckForMultiplePresses(nameof(AppSettingsPage)))
                        return;
                    if (!await this.SaveAppSettingToDatabase())
                        return;
                    await this.Navigation.Pop();
                }
                catch (Exception ex)
                {
                    // When the handler returns false, the bare throw rethrows the original
                    // exception with its stack trace intact.
                    if (!ApplicationHelpersLocal.HandleException(ex))
                        throw;
                }
            });
        }

        public ICommand SaveSettingCommand { get; }

        public ObservableCollection<ForceUnitsPickerItem> ForceUnitsOptions { get; }

        public ForceUnitsPickerItem SelectedForceUnits
        {
            get { return this.selectedForceUnits; }
            set
            {
                this.SetProperty(ref this.selectedForceUnits, value);
            }
        }

        public bool EnableHardwareSpecificSettings
        {
            get { return this.enableHardwareSpecificSettings; }
            set
            {
                this.SetProperty(ref this.enableHardwareSpecificSettings, value);
            }
        }

        public bool UseLegacyDownload
        {
            get { return this.useLegacyDownload; }
            set
            {
                this.SetProperty(ref this.useLegacyDownload, value);
            }
        }

        protected override string BackButtonWarningMessage => "Going back will lose any unsaved changes. Proceed?";

        /// <summary>
        /// Returns false with nothing saved on an invalid unit or a declined device prompt, and
        /// returns true only after everything has been written.
        /// </summary>
        async Task<bool> SaveAppSettingToDatabase()
        {
            // NotSelected is treated like no selection, so saving is blocked until a real unit is
            // chosen.
            if (this.SelectedForceUnits == null || this.SelectedForceUnits.ForceUnits == ForceUnitsEnum.NotSelected)
            {
                ApplicationHelpers.NotifyUser("Ensure all selections have been made and try again");
                return false;
            }
            // The HHD is asked only when connected and the unit differs from the saved one;
            // declining cancels the whole save.
            if (!AppMainPageHelper.RunningOnEmulator && DeviceManager.Instance.HandHeldDynamometerManager.IsDeviceSelected && DeviceManager.Instance.HandHeldDynamometer.IsConnected && this.SelectedForceUnits.ForceUnits != AppSettingRepository.Instance.ForceUnits)
            {
                // The unit is sent to the device before the settings are saved, so if the send
                // throws, nothing is stored and the exception reaches the command's catch.
                if (await Application.Current.MainPage.DisplayAlert("Verify Force Units Change", "Changing Force Units will also change the Force Units on the HHD. Do you wish to do this?", "Yes", "No"))
                    await DeviceManager.Instance.HandHeldDynamometer.SendGlobalForceUnits(this.SelectedForceUnits.ForceUnits);
                else
                    return false;
            }
            // A fresh copy is read so that only these three fields are overwritten.
            var appSetting = AppSettingRepository.Instance.RetrieveSetting();
            appSetting.ForceUnits = this.SelectedForceUnits.ForceUnits.GetDatabaseStringForForceUnits();
            appSetting.EnableHardwareSpecificSettings = this.EnableHardwareSpecificSettings.IntForBool();
            appSetting.UseLegacyDownload = this.UseLegacyDownload.IntForBool();
            AppSettingRepository.Instance.SaveAndUpdateGlobalVariables(appSetting);
            // Runs after saving, so AppSettingRepository.Instance.ForceUnits already holds the new
            // unit when each option is rounded.
            foreach (var settingOption in HHDSettingOptionRepository.Instance.GetAll())
            {
                // Each option is rounded and saved one at a time, so every stored option is
                // rewritten even when the unit did not change.
                settingOption.RoundForcesForUnits(AppSettingRepository.Instance.ForceUnits);
                HHDSettingOptionRepository.Instance.Save(settingOption);
            }
            return true;
        }
    }
}
