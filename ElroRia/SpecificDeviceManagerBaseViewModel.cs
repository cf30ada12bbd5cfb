using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LorsaLio.AppStructure;
using Xamarin.Forms;

namespace ElroRia
{
    /// <summary>
    /// Manages the view models of one kind of device: which one is selected, which key belongs to
    /// which, and the device list page's list, scan and selection. Devices whose names contain
    /// none of DeviceNameContains are not offered.
    /// </summary>
    public abstract class SpecificDeviceManagerBaseViewModel : BaseViewModel
    {
        private readonly bool scanBluetooth;
        private readonly List<DeviceBaseViewModel> managedDevices = new List<DeviceBaseViewModel>();
        private DeviceBaseViewModel currentSelectedDevice;
        private MobileBluetoothDevice selectedDevice;
        private bool isScanning;

        /// <summary>
        /// Runs inside the device manager's constructor, so it reaches the communication manager
        /// through AppSpecific only.
        /// </summary>
        protected SpecificDeviceManagerBaseViewModel(bool scanBluetooth)
        {
            this.scanBluetooth = scanBluetooth;
            var communicationManager = AppSpecific.CommunicationManager;
            Devices = new ObservableCollection<MobileBluetoothDevice>(DevComManagerCoreXamarin.FilterByName(
                communicationManager?.GetInitialDeviceList() ?? new List<MobileBluetoothDevice>(), DeviceNameContains));
            if (communicationManager != null)
            {
                communicationManager.DiscoverDevicesComplete += DiscoverDevicesComplete;
            }
            DiscoverCommand = new Command(async (exec) => await DiscoverDevices());
        }

        public event EventHandler<DeviceSelectedEventArgs> DeviceSelected;

        public ObservableCollection<MobileBluetoothDevice> Devices { get; }

        public ICommand DiscoverCommand { get; }

        public bool IsScanning
        {
            get => isScanning;
            private set => SetProperty(ref isScanning, value);
        }

        public DeviceBaseViewModel CurrentSelectedDevice
        {
            get => currentSelectedDevice;
            private set
            {
                SetProperty(ref currentSelectedDevice, value);
                OnPropertyChanged(nameof(IsDeviceSelected));
            }
        }

        public DeviceBaseViewModel NewlySelectedDevice { get; private set; }

        public bool IsDeviceSelected => CurrentSelectedDevice != null;

        /// <summary>
        /// Picking a device on the list selects its view model, disconnecting the one selected
        /// before, and raises DeviceSelected. The list's selection is then cleared so the same
        /// device can be picked again; the pick echoed back by another list bound here is ignored.
        /// </summary>
        public MobileBluetoothDevice SelectedDevice
        {
            get => selectedDevice;
            set
            {
                if (!SetProperty(ref selectedDevice, value) || value == null)
                {
                    return;
                }

                var deviceViewModel = FindManagedDevice(value) ?? CreateDeviceViewModel(value);
                if (CurrentSelectedDevice != null && CurrentSelectedDevice != deviceViewModel && CurrentSelectedDevice.IsConnected)
                {
                    CurrentSelectedDevice.HandleExitOrDeviceChange();
                }
                SelectDeviceAndAddIfNecessary(deviceViewModel);
                NewlySelectedDevice = CurrentSelectedDevice;
                DeviceSelected?.Invoke(this, new DeviceSelectedEventArgs(value));
                SetProperty(ref selectedDevice, null);
            }
        }

        protected virtual List<string> DeviceNameContains => new List<string>();

        protected abstract DeviceBaseViewModel CreateDeviceViewModel(MobileBluetoothDevice md);

        /// <summary>
        /// Makes the device the selected one without connecting it; a view model for a device
        /// already managed is not added twice, the managed one is selected instead.
        /// </summary>
        public void SelectDeviceAndAddIfNecessary(DeviceBaseViewModel device)
        {
            var managedDevice = FindManagedDevice(device.BluetoothDevice);
            if (managedDevice == null)
            {
                lock (managedDevices)
                {
                    managedDevices.Add(device);
                }
                managedDevice = device;
            }
            CurrentSelectedDevice = managedDevice;
        }

        public DeviceBaseViewModel GetDeviceForKeyIfAvailable(int key)
        {
            lock (managedDevices)
            {
                return managedDevices.FirstOrDefault(d => d.DeviceKey == key);
            }
        }

        /// <summary>
        /// Disconnects every connected device of this kind, e.g. when the app closes.
        /// </summary>
        public void HandleDisconnect()
        {
            List<DeviceBaseViewModel> devices;
            lock (managedDevices)
            {
                devices = managedDevices.Where(d => d.IsConnected).ToList();
            }
            foreach (var device in devices)
            {
                device.HandleExitOrDeviceChange();
            }
        }

        private DeviceBaseViewModel FindManagedDevice(MobileBluetoothDevice mobileDevice)
        {
            lock (managedDevices)
            {
                return managedDevices.FirstOrDefault(d => mobileDevice.Equals(d.BluetoothDevice));
            }
        }

        /// <summary>
        /// Discovery needs the scan permission and, before Android 12, location access with
        /// location turned on; the search itself runs off the UI thread.
        /// </summary>
        private async Task DiscoverDevices()
        {
            try
            {
                var communicationManager = AppSpecific.CommunicationManager;
                if (IsScanning || communicationManager == null)
                {
                    return;
                }
                if (!await communicationManager.HasPermissionToScan() || !await communicationManager.HasPermissionToScanPreAndroid12())
                {
                    return;
                }
                if (!communicationManager.LocationEnabledIfRequired())
                {
                    AppSpecific.CallBackMethods.ShowUserMessage(new UserMessage("Turn on Location to scan for devices.", true)
                    {
                        ShowLongToast = true,
                        Image = UserMessageImage.Warning
                    });
                    return;
                }
                IsScanning = true;
                communicationManager.DiscoverDevices(DeviceNameContains, false, scanBluetooth, false);
            }
            catch (Exception ex)
            {
                if (!AppSpecific.CallBackMethods.HandleException(ex))
                {
                    throw;
                }
            }
        }

        private void DiscoverDevicesComplete(object sender, EventArgs e)
        {
            var found = DevComManagerCoreXamarin.FilterByName(((DiscoverCompleteEventArgs)e).DiscoveredDevices, DeviceNameContains);
            Device.BeginInvokeOnMainThread(() =>
            {
                Devices.Clear();
                foreach (var device in found)
                {
                    Devices.Add(device);
                }
                IsScanning = false;
            });
        }
    }
}
