// Stand-in for Mono.Android (the Android OS as the app sees it): the Bluetooth adapter, its devices
// and RFCOMM sockets. A device is in range once a caller puts it there with the code that takes
// the device's end of each link an app opens to it; a link is a pair of byte pipes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;

namespace Android.Bluetooth
{
    public enum Bond
    {
        None = 10,
        Bonding = 11,
        Bonded = 12
    }

    public class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";

        /// <summary>How long a scan goes on after it has found the devices in range, unless cancelled.</summary>
        private const int ScanMilliseconds = 1000;

        private readonly Dictionary<string, BluetoothDevice> devices = new Dictionary<string, BluetoothDevice>();
        private int scans;

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public bool IsDiscovering { get; private set; }

        public ICollection<BluetoothDevice> BondedDevices
        {
            get
            {
                lock (devices)
                    return devices.Values.Where(d => d.BondState == Bond.Bonded).ToList();
            }
        }

        /// <summary>Any address gives a device; one never put in range has no name and cannot be reached.</summary>
        public BluetoothDevice GetRemoteDevice(string address)
        {
            lock (devices)
                return devices.TryGetValue(address, out var device) ? device : new BluetoothDevice(address, null, Bond.None, null);
        }

        /// <summary>
        /// Stand-in only: puts a device in range (again). accept gets the device's end of each link
        /// an app connects to it and must not block.
        /// </summary>
        public BluetoothDevice PutInRange(string address, string name, bool bonded, Action<Stream> accept)
        {
            lock (devices)
            {
                if (!devices.TryGetValue(address, out var device))
                    devices[address] = device = new BluetoothDevice(address, name, Bond.None, accept);
                device.Name = name;
                device.BondState = bonded ? Bond.Bonded : Bond.None;
                device.Accept = accept;
                device.InRange = true;
                return device;
            }
        }

        /// <summary>
        /// Broadcasts ActionFound for each device in range, then a moment later ActionDiscoveryFinished,
        /// off the calling thread. A discovery already in progress is cancelled first and ends with
        /// its own ActionDiscoveryFinished broadcast.
        /// </summary>
        public bool StartDiscovery()
        {
            List<BluetoothDevice> inRange;
            bool cancelled;
            int scan;
            lock (devices)
            {
                cancelled = IsDiscovering;
                IsDiscovering = true;
                scan = ++scans;
                inRange = devices.Values.Where(d => d.InRange).ToList();
            }
            new Thread(() =>
            {
                if (cancelled)
                    Broadcast(new Intent(ActionDiscoveryFinished));
                foreach (var device in inRange)
                {
                    if (!IsDiscovering || scans != scan)
                        return;
                    Broadcast(new Intent(BluetoothDevice.ActionFound).PutExtra(BluetoothDevice.ExtraDevice, device));
                }
                Thread.Sleep(ScanMilliseconds);
                FinishDiscovery(scan);
            }) { IsBackground = true }.Start();
            return true;
        }

        /// <summary>A discovery in progress ends with its ActionDiscoveryFinished broadcast.</summary>
        public bool CancelDiscovery()
        {
            int scan;
            lock (devices)
            {
                if (!IsDiscovering)
                    return true;
                scan = scans;
            }
            new Thread(() => FinishDiscovery(scan)) { IsBackground = true }.Start();
            return true;
        }

        private void FinishDiscovery(int scan)
        {
            lock (devices)
            {
                if (!IsDiscovering || scans != scan)
                    return;
                IsDiscovering = false;
            }
            Broadcast(new Intent(ActionDiscoveryFinished));
        }

        private static void Broadcast(Intent intent)
        {
            Android.App.Application.Context?.SendBroadcast(intent);
        }
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";

        private readonly List<BluetoothLink> links = new List<BluetoothLink>();

        internal BluetoothDevice(string address, string name, Bond bondState, Action<Stream> accept)
        {
            Address = address;
            Name = name;
            BondState = bondState;
            Accept = accept;
        }

        public string Address { get; }

        public string Name { get; internal set; }

        public Bond BondState { get; internal set; }

        public bool InRange { get; internal set; }

        internal Action<Stream> Accept { get; set; }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);

        /// <summary>Stand-in only: the device is switched off or leaves range; its links drop.</summary>
        public void GoOutOfRange()
        {
            List<BluetoothLink> dropped;
            lock (links)
            {
                InRange = false;
                dropped = links.ToList();
                links.Clear();
            }
            foreach (var link in dropped)
                link.Close();
        }

        /// <summary>Opens a link to the device; connecting pairs an unbonded device.</summary>
        internal BluetoothLink Connect()
        {
            var link = new BluetoothLink();
            lock (links)
            {
                if (!InRange)
                    throw new Java.IO.IOException("read failed, socket might closed or timeout");
                links.Add(link);
                BondState = Bond.Bonded;
            }
            Accept(link.DeviceEnd);
            return link;
        }

        public override bool Equals(object obj) => obj is BluetoothDevice other && other.Address == Address;

        public override int GetHashCode() => Address.GetHashCode();
    }

    public class BluetoothSocket : Java.Lang.Object
    {
        private readonly BluetoothDevice device;
        private BluetoothLink link;

        internal BluetoothSocket(BluetoothDevice device)
        {
            this.device = device;
        }

        public Stream InputStream => link?.AppEnd;

        public Stream OutputStream => link?.AppEnd;

        /// <summary>Throws Java.IO.IOException when the device is off or out of range.</summary>
        public void Connect()
        {
            link = device.Connect();
        }

        public void Close()
        {
            link?.Close();
        }
    }

    /// <summary>Two byte pipes, one each way; closing either end closes both.</summary>
    internal class BluetoothLink
    {
        private readonly BytePipe toDevice = new BytePipe();
        private readonly BytePipe toApp = new BytePipe();

        public BluetoothLink()
        {
            AppEnd = new LinkStream(toApp, toDevice);
            DeviceEnd = new LinkStream(toDevice, toApp);
        }

        public Stream AppEnd { get; }

        public Stream DeviceEnd { get; }

        public void Close()
        {
            toDevice.Close();
            toApp.Close();
        }
    }

    /// <summary>
    /// Read blocks until bytes come; Write blocks while the pipe holds Capacity bytes not yet read;
    /// once closed, Read and Write (a blocked one too) throw Java.IO.IOException.
    /// </summary>
    internal class BytePipe
    {
        private const int Capacity = 1024;

        private readonly Queue<byte> bytes = new Queue<byte>();
        private bool closed;

        public bool IsClosed
        {
            get
            {
                lock (bytes)
                    return closed;
            }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            lock (bytes)
            {
                while (bytes.Count == 0 && !closed)
                    Monitor.Wait(bytes);
                if (closed)
                    throw new Java.IO.IOException("socket closed");
                int n = 0;
                while (n < count && bytes.Count > 0)
                    buffer[offset + n++] = bytes.Dequeue();
                Monitor.PulseAll(bytes);
                return n;
            }
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            lock (bytes)
            {
                for (int i = 0; i < count; i++)
                {
                    while (bytes.Count == Capacity && !closed)
                    {
                        Monitor.PulseAll(bytes);
                        Monitor.Wait(bytes);
                    }
                    if (closed)
                        throw new Java.IO.IOException("Broken pipe");
                    bytes.Enqueue(buffer[offset + i]);
                }
                Monitor.PulseAll(bytes);
            }
        }

        public void Close()
        {
            lock (bytes)
            {
                closed = true;
                Monitor.PulseAll(bytes);
            }
        }
    }

    internal class LinkStream : Stream
    {
        private readonly BytePipe incoming;
        private readonly BytePipe outgoing;

        public LinkStream(BytePipe incoming, BytePipe outgoing)
        {
            this.incoming = incoming;
            this.outgoing = outgoing;
        }

        public override bool CanRead => !incoming.IsClosed;
        public override bool CanWrite => !outgoing.IsClosed;
        public override bool CanSeek => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count) => incoming.Read(buffer, offset, count);
        public override void Write(byte[] buffer, int offset, int count) => outgoing.Write(buffer, offset, count);
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
