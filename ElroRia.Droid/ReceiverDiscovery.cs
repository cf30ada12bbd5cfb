/*
 * Turns Android discovery broadcasts into events: a found-device broadcast raises DeviceFound, a
 * discovery-finished broadcast raises DiscoveryComplete, and other actions are ignored.
 */
using System;
using Android.App;
using Android.Bluetooth;
using Android.Content;

namespace ElroRia
{
    public class ReceiverDiscovery : BroadcastReceiver
    {
        public delegate void DeviceFoundHandler(BluetoothDevice device);
        public event DeviceFoundHandler DeviceFound;
        public event EventHandler DiscoveryComplete;
        
        public override void OnReceive(Context context, Intent intent)
        {

            String action = intent.Action;
            if(action == BluetoothDevice.ActionFound)
            {
                // The device comes from the intent's extra, which is null when absent.
                var device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                DeviceFound?.Invoke(device);
            }
            else if (action == BluetoothAdapter.ActionDiscoveryFinished)
            {
                DiscoveryComplete?.Invoke(this, new EventArgs());
            }
        }
    }
}
