namespace ElroRia
{
    /// <summary>
    /// A change in a connection's state. Per connection they come in the order Connecting, then
    /// ConnectSuccess or ConnectionFailed, and after a success one Disconnected when the link drops.
    /// </summary>
    public class DevComPassthroughStatusNotification : DevComPassthroughObject
    {
        public enum StatusNotifications
        {
            Connecting,
            ConnectSuccess,
            ConnectionFailed,
            Disconnected,
            DiscoverySuccess,
            ReceiveMessage
        }

        public StatusNotifications StatusNotification { get; set; }
        public string ProductName { get; set; }
    }
}
