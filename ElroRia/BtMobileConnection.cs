using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace ElroRia
{
    /// <summary>
    /// Base of a platform's link to one device. The platform's reader puts the received bytes on
    /// ByteQueue; a consumer thread takes them off, reassembles frames across reads and raises
    /// messages and NAKs. Writes go through WriteBytes, one frame at a time.
    /// </summary>
    public abstract class BtMobileConnection : IBtMobileConnection
    {
        protected bool ioOk;
        protected bool readyToStart;
        protected Mutex writeMutex = new Mutex();

        private readonly DevComFraming framing = new DevComFraming();
        private readonly object linkLock = new object();
        private bool linkUp;
        private BackgroundWorker backWorkerReader;

        protected BtMobileConnection(MobileBluetoothDevice mobileDevice, int myRefKey)
        {
            MobileDevice = mobileDevice;
            ReferenceKey = myRefKey;
            BetweenByteDelayMilliseconds = mobileDevice.BetweenByteDelayMilliseconds;
            framing.MessageReceived += (sender, message) => MessageReceived?.Invoke(this,
                new DevComPassthroughMessage { DeviceKey = ReferenceKey, DeviceSerial = MobileDevice.Name, DataMessage = message });
            framing.NegativeAckReceived += (sender, e) => NegativeAckReceived?.Invoke(this, EventArgs.Empty);
            framing.DamagedFrameReceived += (sender, e) => WriteBytes(new[] { DevComFraming.NakByte });
        }

        public event EventHandler<DevComPassthroughStatusNotification.StatusNotifications> StatusChanged;
        public event DcReceiveMessage MessageReceived;
        public event EventHandler NegativeAckReceived;

        public int ReferenceKey { get; }

        public MobileBluetoothDevice MobileDevice { get; }

        public abstract bool IsConnected { get; }

        protected virtual bool UsesReadBackgroundWorker => false;

        protected Queue<byte> ByteQueue { get; } = new Queue<byte>();

        protected Mutex ByteQueueMutex { get; } = new Mutex();

        protected int BetweenByteDelayMilliseconds { get; }

        public abstract void StartMobile(int timesToTry);

        public void StopMobile()
        {
            Stop();
        }

        public bool SendMessage(int messageId, byte[] payload)
        {
            return WriteBytes(DevComFraming.CreateFrame(messageId, payload));
        }

        protected abstract void Start();

        protected abstract void Stop();

        protected abstract bool WriteBytes(byte[] array);

        protected virtual void BackWorkerReaderDoWork(object sender, DoWorkEventArgs e)
        {
        }

        protected virtual void BackWorkerReaderRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// With close false, and only on a connected link, starts the reader and the consumer of
        /// the byte queue; with close true, lets both end.
        /// </summary>
        protected void CreateIOHandles(bool close)
        {
            if (close)
            {
                ioOk = false;
                return;
            }
            if (!IsConnected)
            {
                return;
            }

            ByteQueueMutex.WaitOne();
            ByteQueue.Clear();
            framing.Reset();
            ByteQueueMutex.ReleaseMutex();
            // Set before the reader starts, because the reader loops only while it is true.
            ioOk = true;
            OnDeviceConnection(true);
            if (UsesReadBackgroundWorker)
            {
                backWorkerReader = new BackgroundWorker();
                backWorkerReader.DoWork += BackWorkerReaderDoWork;
                backWorkerReader.RunWorkerCompleted += BackWorkerReaderRunWorkerCompleted;
                backWorkerReader.RunWorkerAsync();
            }
            new Thread(ConsumeByteQueue) { IsBackground = true }.Start();
        }

        protected void OnDeviceConnecting()
        {
            StatusChanged?.Invoke(this, DevComPassthroughStatusNotification.StatusNotifications.Connecting);
        }

        protected void OnDeviceConnectionFailed()
        {
            StatusChanged?.Invoke(this, DevComPassthroughStatusNotification.StatusNotifications.ConnectionFailed);
        }

        /// <summary>
        /// Records the link going up or down; only a link that was up raises Disconnected, so a
        /// Stop that runs twice for one drop reports it once.
        /// </summary>
        protected void OnDeviceConnection(bool connected)
        {
            lock (linkLock)
            {
                if (linkUp == connected)
                {
                    return;
                }
                linkUp = connected;
            }
            if (!connected)
            {
                StatusChanged?.Invoke(this, DevComPassthroughStatusNotification.StatusNotifications.Disconnected);
            }
        }

        private void ConsumeByteQueue()
        {
            var received = new List<byte>();
            while (ioOk)
            {
                ByteQueueMutex.WaitOne();
                while (ByteQueue.Count > 0)
                {
                    received.Add(ByteQueue.Dequeue());
                }
                ByteQueueMutex.ReleaseMutex();

                if (received.Count == 0)
                {
                    Thread.Sleep(5);
                    continue;
                }
                foreach (var b in received)
                {
                    framing.AddByte(b);
                }
                received.Clear();
            }
        }
    }
}
