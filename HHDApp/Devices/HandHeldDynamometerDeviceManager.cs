/*
 * Manages handheld dynamometers: it supplies the name filter for Bluetooth devices, restores the
 * last stored device and runs the selection page. SelectAndConnect pushes the selection page and
 * subscribes to DeviceSelected. The handler then connects the newly chosen device, records it as
 * the most recent one and pops the page. The connect passthrough command instead forwards to the
 * device that is already selected.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using HHDApp.Database.Repositories;
using HHDApp.DranoNex;
using LorsaLio;
using LorsaLio.AppStructure;
using ElroRia;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace HHDApp.Devices
{
	public class HandHeldDynamometerDeviceManager : SpecificDeviceManagerBaseViewModel
	{
		#region Public Variables

		public ICommand SelectCommand { get; }

		public ICommand DeviceConnectCommandPassthrough { get; }

		/// <summary>
		/// Key used in SetToStoredDevice to look up the most recent stored record for this device
		/// type.
		/// </summary>
		public const string DeviceTypeString = "HandHeldDynamometer";

		#endregion

		#region Constructor

		public HandHeldDynamometerDeviceManager() : base(true)
		{
			SelectCommand = new Command((exec) => 
			{
				SelectAndConnect();
			});
			DeviceConnectCommandPassthrough = new Command(async (exec) => 
			{
				try
				{
					// Presses that CheckForMultiplePresses reports as repeated, keyed on this
					// class's name with 1000, return early.
					if (ApplicationHelpers.CheckForMultiplePresses(nameof(HandHeldDynamometerDeviceManager), 1000))
					{
						return;
					}
					if (CurrentSelectedDevice == null) // No device selected
					{
						await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("No Device Selected", "To select your device, go to \"Select Device\" in the menu accessible from the upper right corner.", "OK");
						return;
					}
					((HandHeldDynamometerViewModel)CurrentSelectedDevice).ConnectCommandPassthrough();
				}
				catch (Exception e)
				{
					if (!HHDApp.DranoNex.ApplicationHelpersLocal.HandleException(e)) throw;
				}
			});
		}

		#endregion

		#region Property Overrides

		/// <summary>
		/// Name fragment handed to the base class for matching scanned devices.
		/// </summary>
		protected override List<string> DeviceNameContains => new List<string> { "01165A" };

		#endregion

		#region Public Methods
		public void SetToStoredDevice()
		{
			var storedDeviceModel = StoredDeviceRepository.Instance.RetrieveMostRecentDevice(DeviceTypeString);
			// With no stored record nothing is selected; otherwise a view model is built from the
			// stored address and serial, marked as paired, carrying the stored Id.
			if (storedDeviceModel != null)
			{
				var deviceVM = new HandHeldDynamometerViewModel(new MobileBluetoothDevice(storedDeviceModel.DeviceAddress, storedDeviceModel.DeviceSerialNumber, isPaired: true),
					storedDeviceModel.Id);
				SelectDeviceAndAddIfNecessary(deviceVM);
			}
		}

		public async void SelectAndConnect()
		{
			try
			{
				if (CurrentSelectedDevice != null && CurrentSelectedDevice.IsConnected)
				{
					// Already connected, don't do anything.
					ApplicationHelpers.NotifyUser("Already Connected");
					return;
				}
				// Removing the handler before adding it keeps a single subscription when the
				// command runs several times, so one selection does not trigger several connects.
				DeviceSelected -= HandHeldDynamometerDeviceManagerDeviceSelected;
				DeviceSelected += HandHeldDynamometerDeviceManagerDeviceSelected;
				await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(ViewFactory.CreatePage(this));
			}
			catch (Exception e)
			{
				if (!ApplicationHelpersLocal.HandleException(e)) throw;
			}
		}

		#endregion

		#region Abstract Method Overrides
		protected override DeviceBaseViewModel CreateDeviceViewModel(MobileBluetoothDevice md)
		{
			return new HandHeldDynamometerViewModel(md);
		}
		#endregion

		#region Private Methods
		async void HandHeldDynamometerDeviceManagerDeviceSelected(object sender, DeviceSelectedEventArgs e)
		{
			// A device that is already connected is neither reconnected nor recorded, but the page
			// is popped either way.
			if (!NewlySelectedDevice.IsConnected)
			{
				DeviceManager.Instance.MostRecentDevice = NewlySelectedDevice;
				NewlySelectedDevice.ConnectDevice();
			}
			await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
		}
		#endregion
	}
}
