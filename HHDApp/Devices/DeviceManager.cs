/*
 * Lazily created singleton that sets up the app's one specific device manager, for the handheld
 * dynamometer, and exposes it and its selected device to the rest of the app. The constructor
 * fills the manager list, and the typed properties read it at index zero, so that manager must
 * stay first.
 */
using System;
using System.Collections.Generic;
using HHDApp.Database.Models;
using HHDApp.DranoNex;
using ElroRia;

namespace HHDApp.Devices
{
	public class DeviceManager : DeviceManagerBase
	{
		#region Private Variables

		static DeviceManager instance = null;

		#endregion

		#region Constructor

		public DeviceManager() : base(null, false)
		{
			try
			{
				SetAnticipatedDeviceManagers();
			}
			catch (Exception e)
			{
				// A failure while building the list is rethrown only when the app-wide handler
				// returns false.
				if (!ApplicationHelpersLocal.HandleException(e)) throw;
			}
		}

		#endregion

		#region Properties

		public static DeviceManager Instance => instance ?? (instance = new DeviceManager());

		public HandHeldDynamometerDeviceManager HandHeldDynamometerManager => (HandHeldDynamometerDeviceManager)SpecificDeviceManagers[0];

		public HandHeldDynamometerViewModel HandHeldDynamometer => (HandHeldDynamometerViewModel)HandHeldDynamometerManager.CurrentSelectedDevice;
		#endregion

		#region Public Methods

		// Called from contact support
		public string CreateContactSupportApplicationMessage()
		{
			string dMessage = string.Empty;
			// Returns an empty string when no device is selected or its serial is blank, otherwise
			// a single "Device Serial: ..." line.
			if (!string.IsNullOrWhiteSpace(HandHeldDynamometer?.SerialString))
			{
				dMessage += "Device Serial: " + HandHeldDynamometer.SerialString;
			}
			return dMessage;
		}
		#endregion

		void SetAnticipatedDeviceManagers()
		{
			SpecificDeviceManagers = new List<SpecificDeviceManagerBaseViewModel>()
			{
				new HandHeldDynamometerDeviceManager()
			};
		}
	}
}
