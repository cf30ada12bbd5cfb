using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElroRia
{
    /// <summary>
    /// The platform's communication manager: lists and discovers devices, connects them, sends them
    /// messages and reports their notifications, messages and NAKs.
    /// </summary>
    public interface IDevComMobileManager
    {
        event EventHandler<StatusNotificationEventArgs> StatusNotificationReceived;
        event DcReceiveMessage ReceiveMessage;
        /// <summary>
        /// Raised with the device key when a device answers a damaged frame with a NAK.
        /// </summary>
        event EventHandler<int> NegativeAckByteReceivedPassthrough;
        /// <summary>
        /// Raised with a DiscoverCompleteEventArgs.
        /// </summary>
        event EventHandler DiscoverDevicesComplete;
        event EventHandler UsbPluggedOrUnplugged;

        /// <summary>
        /// Blocks until the device is connected or the connect has failed.
        /// </summary>
        bool AddBluetoothDevice(MobileBluetoothDevice mobileDevice, int timesToTry = 3);
        List<MobileBluetoothDevice> GetInitialDeviceList();
        void DiscoverDevices(List<string> deviceNameContains, bool? scanHid, bool? scanBluetooth, bool? userTurnedOffBluetoothInApp);
        void DisconnectBluetoothDevice(MobileBluetoothDevice mobileDevice);
        bool SendBroadcastMessage(int messageId, byte[] payloadBytes);
        bool SendMessage(int deviceKey, int messageId, byte[] payloadBytes);

        Task<bool> HasPermissionToConnect();
        Task<bool> HasPermissionToScan();
        Task<bool> HasPermissionToScanPreAndroid12();
        bool LocationEnabledIfRequired();
        void CancelDiscover();
        void Stop();
    }
}
