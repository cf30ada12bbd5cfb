using System.Collections.Generic;
using Android.Bluetooth;
using Android.Content;
using System.Threading;
using System;
using System.Threading.Tasks;
using Android.Locations;
using Android.OS;
using Xamarin.Essentials;

namespace ElroRia
{
    public class DevComManagerDroid : DevComManagerCoreXamarin, IDevComMobileManager
    {
        // Bluetooth specific fields and properties.
        private readonly BluetoothAdapter btAdapter;
        protected override bool IsWpf => false;

        readonly ManualResetEvent signalEvent = new ManualResetEvent(false);

        /// <summary>
        /// Bonded devices are listed as soon as the manager is built.
        /// </summary>
        public DevComManagerDroid()
        {
            btAdapter = BluetoothAdapter.DefaultAdapter;
            Start();
        }

        public sealed override void Start()
        {
            base.Start();
            try
            {
                // BondedDevices can throw when Bluetooth is off or unavailable, which the catch
                // below ignores.
                foreach (BluetoothDevice foundDevice in btAdapter.BondedDevices)
                {
                    // Bonded entries with no name are skipped rather than listed.
                    if (foundDevice?.Name != null)
                    {
                        myMobileDeviceList.Add(CreateMobileBluetoothDevice(foundDevice));
                    }
                    else
                    {
                        Console.WriteLine("null device found in bonded device list");
                    }
                }
            }
            catch
            {
                // in some cases, particularly with Samsung devices, it still fails
                // even after request to turn on has been nailed down. Can't turn BT on?
                // no need to do anything. The user is informed that they need to do it
                // in the init, and if they did, then the lack of bluetooth is some other wierd 
                // Samsung thing and nothing to be done about it, so ignore it.
            }
        }

		bool IDevComMobileManager.AddBluetoothDevice(MobileBluetoothDevice mobileDevice, int timesToTry)
		{
			return base.AddBluetoothDevice(mobileDevice, timesToTry);
		}

        public bool LocationEnabledIfRequired()
        {
            // Only Android 9 through 11 need location services on for scanning; below 9 and from
            // 12 on this always returns true.
            if (Build.VERSION.SdkInt < BuildVersionCodes.P || Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                return true;
            }
            Context context = DroidAppSpecific.MainActivity;
            LocationManager locationManager = (LocationManager)context.GetSystemService(Context.LocationService);
            return locationManager.IsLocationEnabled;
        }

        /// <summary>
        /// Below Android 12, scanning is gated by location permission instead of nearby-devices
        /// permission.
        /// </summary>
        public async Task<bool> HasPermissionToScanPreAndroid12()
        {
            string appName = AppSpecific.CallBackMethods.AppName;
            return await AppSpecific.CallBackMethods.RequestPermission(new Permissions.LocationWhenInUse(),
                "Need Location Access",
                "Scanning requires access to Location. If scan continues to fail, go to Location settings for tablet and turn on.",
                "Location Permission Required",
                $"Go to Settings for {appName} and enable Location permission.");
        }

        /// <summary>
        /// Nearby-devices permission exists only from Android 12, so older versions report true
        /// without asking.
        /// </summary>
        public async Task<bool> HasPermissionToScan()
        {
			if (Build.VERSION.SdkInt < BuildVersionCodes.S)
			{
				return true;
			}
			string appName = AppSpecific.CallBackMethods.AppName;
			return await AppSpecific.CallBackMethods.RequestPermission(new BluetoothPermissions(),
				"Need Bluetooth",
				"Scanning requires bluetooth. If scan continues to fail, go to Bluetooth settings for tablet and turn on.",
				"Nearby Devices Permission Required",
				$"Go to Settings for {appName} and enable nearby devices permission.");
		}

		public async Task<bool> HasPermissionToConnect()
		{
			if (Build.VERSION.SdkInt < BuildVersionCodes.S)
			{
				return true;
			}
			string appName = AppSpecific.CallBackMethods.AppName;
			return await AppSpecific.CallBackMethods.RequestPermission(new BluetoothPermissions(),
				"Need Bluetooth",
				"Connecting requires Bluetooth. If connecting continues to fail, go to Bluetooth settings for tablet and turn on.",
				"Nearby Devices Permission Required",
				$"Go to Settings for {appName} and enable nearby devices permission.");
		}

		public void CancelDiscover()
        {
            btAdapter?.CancelDiscovery();
        }

        #region Inherited

        /// <summary> Initialization should take the cross platform string and make a platform specific device </summary>
        protected override object GetPlatformSpecificDevice(MobileBluetoothDevice mobileDevice)
        {
            // GetRemoteDevice returns an object for any valid address, even one not in range.
            BluetoothDevice foundDevice = btAdapter.GetRemoteDevice(mobileDevice.Address);
            if(foundDevice == null)
            {
                return null;
            }
            // An unbonded device is paired first through a throwaway connection, key -1, so the
            // app sees the bond before connecting.
            if (foundDevice.BondState != Bond.Bonded)
            {
                // Android will only go so far in pairing and then it will automatically reset.
                // the app needs to know that it is paired with the device, not just that the
                // android element thinks it is paired. To do so, the app needs to initialize the 
                // connection twice with different outcomes. Should really only need to be done once.
                BtDroidConnection dc = new BtDroidConnection(mobileDevice, foundDevice, -1);
                dc.Pair();
            }
            return foundDevice;
        }

        protected override IBtMobileConnection GetPlatformSpecificConnection(MobileBluetoothDevice mobileDevice, object platformSpecificDevice, int referenceKey)
        { 
            if (platformSpecificDevice is BluetoothDevice device)
            {
                return new BtDroidConnection(mobileDevice, device, referenceKey);
            }
            return null;
        }

        protected override void HandlePlatformConnectionTasks(object platformDevice)
        {
            // Nothing to do in Droid
        }

        /// <summary>
        /// Blocks the calling thread until discovery finishes and the shared list has been updated;
        /// the list is returned through myMobileDeviceList, not the return value.
        /// </summary>
        protected override List<MobileBluetoothDevice> DiscoverDevicesMobile()
        {
            ThreadDiscover myDiscoverThread = new ThreadDiscover(Android.App.Application.Context);
            myDiscoverThread.DiscoverComplete += DiscoverThreadDiscoverComplete;
            myDiscoverThread.Start();
            signalEvent.WaitOne();
            // Reset so the next discovery waits again instead of passing straight through.
            signalEvent.Reset();
            return null;
        }

        protected override List<MobileBluetoothDevice> DiscoverDevicesMobileWpf(List<string> deviceNameContains, bool scanHid, bool scanBluetooth, bool userTurnedOffBluetoothInApp)
        {
            return null;
        }

        static MobileBluetoothDevice CreateMobileBluetoothDevice(BluetoothDevice bd)
        {
            return new MobileBluetoothDevice(bd.Address, bd.Name, (bd.BondState == Bond.Bonded), false);
        }

        /// <summary>
        /// Unpaired entries from earlier scans are dropped, paired ones kept, then new finds added
        /// unless their address is already present.
        /// </summary>
        private void DiscoverThreadDiscoverComplete(List<BluetoothDevice> discoverDeviceList)
        {
            // remove all devices from the current list which are not paired
            List<MobileBluetoothDevice> del = new List<MobileBluetoothDevice>();
            foreach (MobileBluetoothDevice mbd in myMobileDeviceList)
            {
                if (!mbd.IsPaired)
                {
                    del.Add(mbd);
                }
            }
            foreach (MobileBluetoothDevice mbd in del)
            {
                myMobileDeviceList.Remove(mbd);
            }

            // add all discovered devices to the current list (paired already, so discard those)
            foreach (BluetoothDevice bd in discoverDeviceList)
            {
                MobileBluetoothDevice newMbd = CreateMobileBluetoothDevice(bd);
                bool alreadyInList = false;
                foreach (MobileBluetoothDevice mbd in myMobileDeviceList)
                {
                    if (newMbd.Address == mbd.Address)
                        alreadyInList = true;
                }
                if (!alreadyInList)          // if in the list already skip it
                    myMobileDeviceList.Add(newMbd);
            }

            // Releases the thread waiting in DiscoverDevicesMobile.
            signalEvent.Set();  // sending the signal
        }

        event EventHandler<StatusNotificationEventArgs> IDevComMobileManager.StatusNotificationReceived
        {
            add => base.StatusNotificationReceived += value;
            remove => base.StatusNotificationReceived -= value;
        }

        event DcReceiveMessage IDevComMobileManager.ReceiveMessage
        {
            add => base.ReceiveMessage += value;
            remove => base.ReceiveMessage -= value;
        }

        event EventHandler<int> IDevComMobileManager.NegativeAckByteReceivedPassthrough
        {
            add => base.NegativeAckByteReceivedPassthrough += value;
            remove => base.NegativeAckByteReceivedPassthrough -= value;
        }
        event EventHandler IDevComMobileManager.DiscoverDevicesComplete
        {
            add => base.DiscoverDevicesComplete += value;
            remove => base.DiscoverDevicesComplete -= value;
        }

        event EventHandler IDevComMobileManager.UsbPluggedOrUnplugged
        {
            add => base.UsbPluggedOrUnplugged += value;
            remove => base.UsbPluggedOrUnplugged -= value;
        }

        List<MobileBluetoothDevice> IDevComMobileManager.GetInitialDeviceList()
        {
            return base.GetInitialDeviceList();
        }

        void IDevComMobileManager.DiscoverDevices(List<string> deviceNameContains, bool? scanHid, bool? scanBluetooth, bool? userTurnedOffBluetoothInApp)
        {
            base.DiscoverDevices(deviceNameContains, scanHid, scanBluetooth, userTurnedOffBluetoothInApp);
        }

        void IDevComMobileManager.DisconnectBluetoothDevice(MobileBluetoothDevice mobileDevice)
        {
            base.DisconnectBluetoothDevice(mobileDevice);
        }

        bool IDevComMobileManager.SendBroadcastMessage(int messageId, byte[] payloadBytes)
        {
            return base.SendBroadcastMessage(messageId, payloadBytes);
        }

        bool IDevComMobileManager.SendMessage(int deviceKey, int messageId, byte[] payloadBytes)
        {
            return base.SendMessage(deviceKey, messageId, payloadBytes);
        }

        #endregion
    }
}
