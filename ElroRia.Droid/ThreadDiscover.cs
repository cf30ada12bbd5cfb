using System;
using System.Collections.Generic;
using Android.Bluetooth;
using Android.Content;
using Java.Lang;
using Application = Android.App.Application;

namespace ElroRia
{
    /// <summary>
    /// Run only registers the receiver and starts discovery; results arrive later through
    /// broadcasts, not on this thread, unless discovery cannot start.
    /// </summary>
    public class ThreadDiscover : Thread
    {
        public delegate void DiscoverCompleteHandler(List<BluetoothDevice> deviceList);
        public event DiscoverCompleteHandler DiscoverComplete;
        private readonly Context ctxt;
        private List<BluetoothDevice> deviceList = new List<BluetoothDevice>();
        private ReceiverDiscovery receiver;
        private bool skipCancelledFinish;

        public ThreadDiscover(Context ctxt)
        {
            this.ctxt = ctxt;
        }

        public override void Run()
        {
            BluetoothAdapter bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            deviceList = new List<BluetoothDevice>();
            receiver = new ReceiverDiscovery();
            IntentFilter filter = new IntentFilter(BluetoothDevice.ActionFound);
            IntentFilter filter2 = new IntentFilter(BluetoothAdapter.ActionDiscoveryFinished);
            // Both filters go to one receiver so found devices and completion share the same
            // handler.
            ctxt.RegisterReceiver(receiver, filter);
            ctxt.RegisterReceiver(receiver, filter2);
            receiver.DeviceFound += ReceiverDeviceFound;
            receiver.DiscoveryComplete += ReceiverDiscoveryComplete;
            // A running scan is cancelled so a fresh one starts; the cancelled scan's finish
            // event still reaches the receiver and is skipped, so only this run's finish counts.
            if (bluetoothAdapter.IsDiscovering)
            {
                skipCancelledFinish = true;
                bluetoothAdapter.CancelDiscovery();
            }
            // A scan that cannot start never broadcasts its finish, so this run finishes here.
            if (!bluetoothAdapter.StartDiscovery())
            {
                ReceiverDiscoveryComplete(this, EventArgs.Empty);
            }
        }

        private void ReceiverDiscoveryComplete(object sender, EventArgs e)
        {
            if (skipCancelledFinish)
            {
                skipCancelledFinish = false;
                return;
            }
            DiscoverComplete?.Invoke(deviceList);
            System.Console.WriteLine($"Discovery Complete. Found devices: {deviceList.Count}");
            // Unregisters after reporting, so each ThreadDiscover serves a single discovery.
            ctxt.UnregisterReceiver(receiver);
        }

        private void ReceiverDeviceFound(BluetoothDevice device)
        {
            // Unnamed devices are dropped, matching the bonded-list filter.
            if (device == null || device.Name == null)
            {
                System.Console.WriteLine("Null device found");
                return;
            }

            System.Console.WriteLine("ReceiverDeviceFound: " + device.Name);
            // Discovery can report the same device several times; only the first is kept.
            if (deviceList.Contains(device))
            {
                System.Console.WriteLine("Duplicate device found" + device.Name);
                return;
            }
            deviceList.Add(device);
        }
    }
}
