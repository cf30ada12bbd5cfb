/*
 * Event data that hands subscribers the list of Bluetooth devices a discovery found; the list
 * reference is stored as given.
 */
using System;
using System.Collections.Generic;

namespace ElroRia
{
    public class DiscoverCompleteEventArgs : EventArgs
    {
        public DiscoverCompleteEventArgs(List<MobileBluetoothDevice> discoveredDevices)
        {
            DiscoveredDevices = discoveredDevices;
        }

        public List<MobileBluetoothDevice> DiscoveredDevices { get; }
    }
}
