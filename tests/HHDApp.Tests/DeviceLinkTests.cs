using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElroRia;
using HhdSimulator;
using Xunit;
using Status = ElroRia.DevComPassthroughStatusNotification.StatusNotifications;

namespace HHDApp.Tests
{
    /// <summary>
    /// The Android communication manager and its Bluetooth connections against the stand-in HHD.
    /// </summary>
    public class DeviceLinkTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with its own manager and
        /// no earlier connections.
        /// </summary>
        private readonly IDevComMobileManager manager = new DevComManagerDroid();
        private readonly BlockingCollection<object> received = new BlockingCollection<object>();

        public DeviceLinkTests()
        {
            // A NAK arrives as the bare int device key, so Next<int> finds it.
            manager.StatusNotificationReceived += (s, e) => received.Add(e.PassthroughNotification);
            manager.ReceiveMessage += (s, e) => received.Add(e);
            manager.NegativeAckByteReceivedPassthrough += (s, key) => received.Add(key);
            manager.DiscoverDevicesComplete += (s, e) => received.Add(e);
        }

        [Fact]
        public async Task ConnectingGivesAKeyAndRequestsGetReplies()
        {
            // Battery level 7 is what the 0x61 request must return as its one-byte payload.
            var hhd = new Dynamometer { BatteryLevel = 7 };
            int key = await Connect(hhd);

            // A null payload sends the request with no data; SendMessage must report the send as
            // done.
            Assert.True(manager.SendMessage(key, 0x61, null));
            var reply = Next<DevComPassthroughMessage>();
            Assert.Equal(key, reply.DeviceKey);
            Assert.Equal(0x61, reply.DataMessage.MessageType);
            Assert.Equal(new byte[] { 7 }, reply.DataMessage.Payload);
        }

        [Fact]
        public async Task DamagedFrameGivesNak()
        {
            var hhd = new Dynamometer();
            int key = await Connect(hhd);

            // The HHD damages its next reply. The send's result is not checked; only the NAK
            // carrying this device's key is expected.
            hhd.GarbleNextMessage();
            manager.SendMessage(key, 0x51, null);

            Assert.Equal(key, Next<int>());
        }

        [Fact]
        public async Task DisconnectGivesOneDisconnectedAndReconnectANewKey()
        {
            var hhd = new Dynamometer();
            int key = await Connect(hhd);

            // The disconnect runs on a worker thread, like the connect. Exactly this key must be
            // reported Disconnected, and the reconnect below must hand out a different key.
            await Task.Run(() => manager.DisconnectBluetoothDevice(new MobileBluetoothDevice(hhd.Address, hhd.Name, true)));
            var disconnected = Next<DevComPassthroughStatusNotification>();
            Assert.Equal((Status.Disconnected, key), (disconnected.StatusNotification, disconnected.DeviceKey));

            int newKey = await Connect(hhd);
            Assert.NotEqual(key, newKey);
        }

        [Fact]
        public async Task DeviceOutOfRangeFailsToConnect()
        {
            var hhd = new Dynamometer();
            // In range but switched off: the connect must fail, and Connecting must still be
            // announced before ConnectionFailed.
            hhd.PutInRange();
            hhd.SwitchOff();

            Assert.False(await AddBluetoothDevice(hhd));
            Assert.Equal(Status.Connecting, Next<DevComPassthroughStatusNotification>().StatusNotification);
            Assert.Equal(Status.ConnectionFailed, Next<DevComPassthroughStatusNotification>().StatusNotification);
        }

        [Fact]
        public void DiscoveryListsDevicesInRangeWhoseNameMatches()
        {
            // Discovery needs an application context. ??= sets one only if none exists, since it
            // is static and may be shared with other tests.
            Android.App.Application.Context ??= new Android.App.Activity();
            var hhd = new Dynamometer("HHD-01165A-0042");
            var other = new Dynamometer("Headphones");
            hhd.PutInRange(bonded: false);
            other.PutInRange(bonded: false);

            // Only devices in range whose name contains "01165A" may be listed. The unbonded HHD
            // must show up as not paired and the headphones must not show up.
            manager.DiscoverDevices(new List<string> { "01165A" }, false, true, false);

            var found = Next<DiscoverCompleteEventArgs>().DiscoveredDevices;
            Assert.Contains(found, d => d.Address == hhd.Address && d.Name == hhd.Name && !d.IsPaired);
            Assert.DoesNotContain(found, d => d.Address == other.Address);
        }

        [Fact]
        public void DiscoveryWhileAnotherScanRunsListsDevicesInRange()
        {
            Android.App.Application.Context ??= new Android.App.Activity();
            var hhd = new Dynamometer("HHD-01165A-0043");
            hhd.PutInRange(bonded: false);
            // A scan someone else started, e.g. the phone's Bluetooth settings, is still going.
            Android.Bluetooth.BluetoothAdapter.DefaultAdapter.StartDiscovery();

            // Discovery must still finish and list the HHD although the adapter was already
            // discovering when it was asked.
            manager.DiscoverDevices(new List<string> { "01165A" }, false, true, false);

            var found = Next<DiscoverCompleteEventArgs>().DiscoveredDevices;
            Assert.Contains(found, d => d.Address == hhd.Address && d.Name == hhd.Name && !d.IsPaired);
        }

        [Fact]
        public async Task LinkDroppingMidMessageLeavesTheNextMessageFree()
        {
            // A device that takes the link but reads nothing, so a long message fills the link and
            // waits part way through until the link drops.
            var device = Android.Bluetooth.BluetoothAdapter.DefaultAdapter.PutInRange("00:11:65:B0:00:01", "HHD-01165A-0044", true, stream => { });
            // This device is connected straight through the adapter, without a Dynamometer, so
            // nothing ever answers it.
            Assert.True(await Task.Run(() => manager.AddBluetoothDevice(new MobileBluetoothDevice(device.Address, device.Name, true), 0)));
            Assert.Equal(Status.Connecting, Next<DevComPassthroughStatusNotification>().StatusNotification);
            var success = Next<DevComPassthroughStatusNotification>();
            Assert.Equal(Status.ConnectSuccess, success.StatusNotification);
            int key = success.DeviceKey;
            // 4000 bytes are more than the unread link takes, so this send must still be blocked
            // after a second.
            var longMessage = Task.Run(() => manager.SendMessage(key, 0x70, new byte[4000]));
            await Task.Delay(1000);
            Assert.False(longMessage.IsCompleted);
            // A second send is started while the first is blocked, so it is waiting behind it when
            // the link drops.
            var nextMessage = Task.Run(() => manager.SendMessage(key, 0x61, null));
            await Task.Delay(500);

            device.GoOutOfRange();

            // Once the device leaves range, the blocked send fails with Java's IOException.
            await Assert.ThrowsAsync<Java.IO.IOException>(() => longMessage);
            // WhenAny returns the delay if it finishes first, so this fails unless the second send
            // finishes within 10 s of the drop.
            Assert.Same(nextMessage, await Task.WhenAny(nextMessage, Task.Delay(TimeSpan.FromSeconds(10))));
            Assert.Equal(Status.Disconnected, Next<DevComPassthroughStatusNotification>().StatusNotification);
        }

        /// <summary>Connects the HHD, checks Connecting then ConnectSuccess come next, and returns its key.</summary>
        private async Task<int> Connect(Dynamometer hhd)
        {
            // The device is put in range first, so the connect can find it.
            hhd.PutInRange();
            Assert.True(await AddBluetoothDevice(hhd));
            Assert.Equal(Status.Connecting, Next<DevComPassthroughStatusNotification>().StatusNotification);
            var success = Next<DevComPassthroughStatusNotification>();
            Assert.Equal(Status.ConnectSuccess, success.StatusNotification);
            return success.DeviceKey;
        }

        /// <summary>
        /// Connects on a worker thread, as the app does; on the test's own thread the reader's
        /// background worker would hold the test open until the link drops.
        /// </summary>
        private Task<bool> AddBluetoothDevice(Dynamometer hhd)
        {
            // The device is connected with the same address and name as the HHD.
            return Task.Run(() => manager.AddBluetoothDevice(new MobileBluetoothDevice(hhd.Address, hhd.Name, true), 0));
        }

        /// <summary>The next event of type T, skipping others; fails after 15 s without one.</summary>
        private T Next<T>()
        {
            // Each TryTake waits up to 15 s, and the wait starts again after every skipped item,
            // so one call can take longer overall. Skipped items are taken off the queue and lost.
            while (received.TryTake(out var item, TimeSpan.FromSeconds(15)))
            {
                if (item is T found)
                {
                    return found;
                }
            }
            throw new TimeoutException("no " + typeof(T).Name);
        }
    }
}
