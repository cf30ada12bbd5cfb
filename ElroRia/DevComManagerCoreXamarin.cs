/*
 * Connects devices through the platform hooks, keeps the live connections in a locked table from
 * key to connection, and forwards each connection's events under its key. AddBluetoothDevice takes
 * a fresh key, asks the subclass for a platform device and a connection, wires the events, stores
 * the connection, runs the platform tasks and then blocks in StartMobile. A failed start takes the
 * entry out again. Every removal goes through TakeConnections, so Stop, DisconnectBluetoothDevice,
 * a failed start and a Disconnected status all empty the table the same way. Sends find their
 * connections under the lock and write outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ElroRia
{
    /// <summary>
    /// Platform-independent part of the communication manager: keeps the device list and one
    /// connection per device key, turns the connections' events into status notifications,
    /// messages and NAKs, and frames what is sent. Keys are never reused, so a late notification
    /// from an old connection cannot reach a newer device.
    /// </summary>
    public abstract class DevComManagerCoreXamarin
    {
        /// <summary>
        /// Guarded by locking the dictionary itself; it is only read or changed inside lock
        /// (connections). Calls that may block or raise events, such as StartMobile, StopMobile and
        /// SendMessage, run after the lock is released.
        /// </summary>
        private readonly Dictionary<int, IBtMobileConnection> connections = new Dictionary<int, IBtMobileConnection>();
        /// <summary>
        /// Only ever raised through Interlocked.Increment, so concurrent adds get distinct keys;
        /// the first device gets key 1.
        /// </summary>
        private int lastDeviceKey;

        protected List<MobileBluetoothDevice> myMobileDeviceList = new List<MobileBluetoothDevice>();

        public event EventHandler<StatusNotificationEventArgs> StatusNotificationReceived;
        public event DcReceiveMessage ReceiveMessage;
        public event EventHandler<int> NegativeAckByteReceivedPassthrough;
        public event EventHandler DiscoverDevicesComplete;
        public event EventHandler UsbPluggedOrUnplugged;

        protected abstract bool IsWpf { get; }

        /// <summary>
        /// Empties the device list; the platform then fills it with the devices it already knows.
        /// </summary>
        public virtual void Start()
        {
            myMobileDeviceList.Clear();
        }

        public void Stop()
        {
            // Empties the whole table in one locked step before any link is stopped. A
            // Disconnected raised by a stopping link then finds nothing left to remove, but it is
            // still reported.
            foreach (var connection in TakeConnections(c => true))
            {
                connection.StopMobile();
            }
        }

        /// <summary>
        /// Blocks while connecting. The device gets a new key; Connecting, then ConnectSuccess or
        /// ConnectionFailed are reported under it.
        /// </summary>
        public bool AddBluetoothDevice(MobileBluetoothDevice mobileDevice, int timesToTry = 3)
        {
            // The key is taken before anything can fail, so a device with no platform counterpart
            // still reports ConnectionFailed under a key of its own.
            int deviceKey = Interlocked.Increment(ref lastDeviceKey);
            object platformDevice = GetPlatformSpecificDevice(mobileDevice);
            // A null platform device skips creating a connection and ends in the same failure path
            // as a null connection.
            IBtMobileConnection connection = platformDevice == null ? null
                : GetPlatformSpecificConnection(mobileDevice, platformDevice, deviceKey);
            if (connection == null)
            {
                RaiseStatusNotification(deviceKey, mobileDevice, DevComPassthroughStatusNotification.StatusNotifications.ConnectionFailed);
                return false;
            }

            // Wired before StartMobile, so the statuses raised while connecting are already
            // forwarded.
            connection.StatusChanged += ConnectionStatusChanged;
            connection.MessageReceived += (sender, message) => ReceiveMessage?.Invoke(this, message);
            // The lambda captures deviceKey, so each NAK is reported with the key this connection
            // was added under.
            connection.NegativeAckReceived += (sender, e) => NegativeAckByteReceivedPassthrough?.Invoke(this, deviceKey);
            lock (connections)
            {
                // Stored before StartMobile, so a Disconnected that arrives while the connect
                // blocks already finds the entry to remove.
                connections[deviceKey] = connection;
            }

            HandlePlatformConnectionTasks(platformDevice);
            connection.StartMobile(timesToTry);
            // Success is read from IsConnected after StartMobile returns. Unlike the
            // null-connection path, no ConnectionFailed is raised here.
            if (!connection.IsConnected)
            {
                // Matches by reference, so only this connection's entry is removed.
                TakeConnections(c => c == connection);
                return false;
            }

            // ConnectSuccess is raised by the manager, not by the connection, and only after
            // IsConnected was seen true.
            RaiseStatusNotification(deviceKey, mobileDevice, DevComPassthroughStatusNotification.StatusNotifications.ConnectSuccess);
            return true;
        }

        public List<MobileBluetoothDevice> GetInitialDeviceList()
        {
            return new List<MobileBluetoothDevice>(myMobileDeviceList);
        }

        /// <summary>
        /// Discovers on a worker thread, then raises DiscoverDevicesComplete with the known and
        /// found devices whose names contain one of deviceNameContains (all when none is given).
        /// </summary>
        public void DiscoverDevices(List<string> deviceNameContains, bool? scanHid, bool? scanBluetooth, bool? userTurnedOffBluetoothInApp)
        {
            // Returns at once; the result and any failure arrive on a thread-pool thread, not on
            // the caller's.
            Task.Run(() =>
            {
                try
                {
                    // Missing flags default to no HID scan, a Bluetooth scan, and Bluetooth not
                    // turned off by the user.
                    var found = IsWpf
                        ? DiscoverDevicesMobileWpf(deviceNameContains, scanHid ?? false, scanBluetooth ?? true, userTurnedOffBluetoothInApp ?? false)
                        : DiscoverDevicesMobile();
                    // Android returns null and leaves its result in myMobileDeviceList.
                    found = FilterByName(found ?? GetInitialDeviceList(), deviceNameContains);
                    DiscoverDevicesComplete?.Invoke(this, new DiscoverCompleteEventArgs(found));
                }
                catch (Exception ex)
                {
                    // An exception the callback does not handle is rethrown into the task from
                    // Task.Run, which this method does not keep.
                    if (!AppSpecific.CallBackMethods.HandleException(ex))
                    {
                        throw;
                    }
                }
            });
        }

        public void DisconnectBluetoothDevice(MobileBluetoothDevice mobileDevice)
        {
            // Every connection whose device equals mobileDevice is removed and stopped, whatever
            // its key; when none matches, nothing happens.
            foreach (var connection in TakeConnections(c => c.MobileDevice.Equals(mobileDevice)))
            {
                connection.StopMobile();
            }
        }

        public bool SendBroadcastMessage(int messageId, byte[] payloadBytes)
        {
            List<IBtMobileConnection> all;
            lock (connections)
            {
                // Snapshot taken under the lock, so the sends run without holding it while the
                // table may change.
                all = connections.Values.ToList();
            }
            bool sent = false;
            foreach (var connection in all.Where(c => c.IsConnected))
            {
                // Using |= rather than || means every connected device is still tried after one
                // succeeds. The result is true if at least one accepted the frame, and false when
                // none is connected.
                sent |= connection.SendMessage(messageId, payloadBytes);
            }
            return sent;
        }

        public bool SendMessage(int deviceKey, int messageId, byte[] payloadBytes)
        {
            IBtMobileConnection connection;
            lock (connections)
            {
                connections.TryGetValue(deviceKey, out connection);
            }
            // An unknown or already removed key and a link that is not connected both return false
            // without writing.
            if (connection == null || !connection.IsConnected)
            {
                return false;
            }
            return connection.SendMessage(messageId, payloadBytes);
        }

        internal static List<MobileBluetoothDevice> FilterByName(List<MobileBluetoothDevice> devices, List<string> deviceNameContains)
        {
            if (deviceNameContains == null || deviceNameContains.Count == 0)
            {
                return devices;
            }
            // Without a filter the same list instance is returned, otherwise a new list. The match
            // is a case-sensitive substring test against any of the parts, and devices without a
            // name never pass; for example, the filter "Ab" keeps "Abc" but not "abc".
            return devices.Where(d => d.Name != null && deviceNameContains.Any(part => d.Name.Contains(part))).ToList();
        }

        protected abstract object GetPlatformSpecificDevice(MobileBluetoothDevice mobileDevice);

        protected abstract IBtMobileConnection GetPlatformSpecificConnection(MobileBluetoothDevice mobileDevice, object platformSpecificDevice, int referenceKey);

        protected abstract void HandlePlatformConnectionTasks(object platformDevice);

        protected abstract List<MobileBluetoothDevice> DiscoverDevicesMobile();

        protected abstract List<MobileBluetoothDevice> DiscoverDevicesMobileWpf(List<string> deviceNameContains, bool scanHid, bool scanBluetooth, bool userTurnedOffBluetoothInApp);

        private void ConnectionStatusChanged(object sender, DevComPassthroughStatusNotification.StatusNotifications status)
        {
            var connection = (IBtMobileConnection)sender;
            // A Disconnected first removes the connection, so later sends to its key return false.
            // If Stop or DisconnectBluetoothDevice already took the entry, the removal finds
            // nothing and the status is still forwarded.
            if (status == DevComPassthroughStatusNotification.StatusNotifications.Disconnected)
            {
                TakeConnections(c => c == connection);
            }
            // Forwarded with the connection's own key and device, not looked up in the table, so
            // it works after removal.
            RaiseStatusNotification(connection.ReferenceKey, connection.MobileDevice, status);
        }

        /// <summary>
        /// The device is known by its Bluetooth name, which serves as its product name and serial.
        /// </summary>
        private void RaiseStatusNotification(int deviceKey, MobileBluetoothDevice mobileDevice, DevComPassthroughStatusNotification.StatusNotifications status)
        {
            StatusNotificationReceived?.Invoke(this, new StatusNotificationEventArgs
            {
                PassthroughNotification = new DevComPassthroughStatusNotification
                {
                    DeviceKey = deviceKey,
                    DeviceSerial = mobileDevice.Name,
                    ProductName = mobileDevice.Name,
                    StatusNotification = status
                },
                DeviceName = mobileDevice.Name
            });
        }

        /// <summary>
        /// Removes the matching connections from the table and returns them.
        /// </summary>
        private List<IBtMobileConnection> TakeConnections(Func<IBtMobileConnection, bool> match)
        {
            // Filtering and removing under one lock means each connection is handed to at most one
            // caller, so two concurrent removals never both stop the same link.
            lock (connections)
            {
                // ToList collects the matches first, because a dictionary cannot be changed while
                // it is being enumerated.
                var taken = connections.Where(pair => match(pair.Value)).ToList();
                foreach (var pair in taken)
                {
                    connections.Remove(pair.Key);
                }
                return taken.Select(pair => pair.Value).ToList();
            }
        }
    }
}
