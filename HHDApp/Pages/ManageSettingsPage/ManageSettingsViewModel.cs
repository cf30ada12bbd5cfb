/*
 * Backs the settings list. PopulateSettings loads setting options from the repository, and
 * choosing one opens a page for that setting. A sync command compares settings under a busy popup
 * and then shows the synchronizer popup. The sync button shows on an emulator, or when the
 * selected device is connected and compared.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using ElneLin.Common;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.Controls;
using HHDApp.Controls.AutoCompleteHelpers;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.Devices;
using HHDApp.DranoNex;
using HHDApp.Pages.SettingPage;
using HHDApp.SettingSynchronizer;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace HHDApp.Pages.ManageSettingsPage
{
	public class ManageSettingsViewModel : BaseViewModel
	{
		#region Constructor
		public ManageSettingsViewModel()
		{
			SynchronizeSettingsCommand = new Command(async (exec) =>
			{
				try
				{
					// Repeated taps on the sync button are filtered under this page's name key.
					if (ApplicationHelpers.CheckForMultiplePresses(nameof(ManageSettingsPage), 1000))
						return;
					var synchronizerViewModel = new SettingSynchronizerViewModel();
					// The busy popup covers the comparison and is popped before the synchronizer
					// popup is pushed, so the two never stack; a failed comparison pops it too.
					await Navigation.PushPopupAsync(new BusyPopup("Comparing Settings"));
					try
					{
						await synchronizerViewModel.PopulateSettings();
					}
					finally
					{
						await Navigation.PopPopupAsync();
					}
					// This runs only if the comparison finished without throwing, so the
					// synchronizer popup always opens with populated settings.
					await Navigation.PushPopupAsync(ViewFactory.CreatePopupPage(synchronizerViewModel));
				}
				catch (Exception ex)
				{
					if (!ApplicationHelpersLocal.HandleException(ex, true))
						throw;
				}
			});
		}
		#endregion

		#region Fields
		private HHDSettingOption selectedSetting;
		private ObservableCollection<HHDSettingOption> settings = new ObservableCollection<HHDSettingOption>();
		#endregion

		#region Commands
		public ICommand SynchronizeSettingsCommand { get; }
		#endregion

		#region Properties
		public HandHeldDynamometerDeviceManager HHDManager => DeviceManager.Instance.HandHeldDynamometerManager;
		public bool ShowSyncButton
		{
			get
			{
				if (AppMainPageHelper.RunningOnEmulator)
					return true;
				// The selected device is cast to HandHeldDynamometerViewModel. If no device is
				// selected, the property returns false.
				var device = (HandHeldDynamometerViewModel)HHDManager.CurrentSelectedDevice;
				return device?.ConnectedAndCompared == true;
			}
		}
		public ObservableCollection<HHDSettingOption> Settings { get => settings; set => SetProperty(ref settings, value); }
		public HHDSettingOption SelectedSetting
		{
			get => selectedSetting;
			set
			{
				SetProperty(ref selectedSetting, value);
				// The field is stored before navigation starts. Setting the selection to null
				// stores it without opening a page.
				if (value != null)
				{
					ShowSetting(selectedSetting);
				}
			}
		}
		#endregion

		#region Methods
		public void PopulateSettings()
		{
			try
			{
				// The property gets a new collection instance instead of a refill, so bound lists
				// are updated through the setter.
				Settings = HHDSettingOptionRepository.Instance.GetObservableCollection();
			}
			catch (Exception ex)
			{
				if (!ApplicationHelpersLocal.HandleException(ex, true))
					throw;
			}
		}
		#endregion

		#region Private Methods
		private async void ShowSetting(HHDSettingOption setting)
		{
			var viewModel = new SettingViewModel(setting);
			await Navigation.Push(ViewFactory.CreatePage(viewModel));
		}
		#endregion
	}
}
