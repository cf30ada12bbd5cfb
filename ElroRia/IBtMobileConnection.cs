using System;

namespace ElroRia
{
    /// <summary>
    /// One link to one device, known to the communication manager by ReferenceKey.
    /// </summary>
    public interface IBtMobileConnection
    {
        /// <summary>
        /// Connecting, ConnectionFailed and Disconnected, as the link changes.
        /// </summary>
        event EventHandler<DevComPassthroughStatusNotification.StatusNotifications> StatusChanged;
        event DcReceiveMessage MessageReceived;
        event EventHandler NegativeAckReceived;

        int ReferenceKey { get; }
        MobileBluetoothDevice MobileDevice { get; }
        bool IsConnected { get; }

        void StartMobile(int timesToTry);
        void StopMobile();
        bool SendMessage(int messageId, byte[] payload);
    }
}
