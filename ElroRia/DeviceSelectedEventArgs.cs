/*
 * Event data that carries the single Bluetooth device a selection refers to.
 */
using System;

namespace ElroRia
{
    public class DeviceSelectedEventArgs : EventArgs
    {
        public DeviceSelectedEventArgs(MobileBluetoothDevice device)
        {
            Device = device;
        }

        public MobileBluetoothDevice Device { get; }
    }
}
