/*
 * Runs one RFCOMM Bluetooth link to an Android device on top of the shared mobile connection base.
 * Start opens the socket with paced retries and hands it to CreateIOHandles. WriteBytes sends
 * bytes one at a time under writeMutex. BackWorkerReaderDoWork copies incoming blocks into the
 * shared ByteQueue under ByteQueueMutex. The ioOk flag and the socket field tie these paths
 * together: Stop clears ioOk, closes and nulls the socket, and is called here from write failure,
 * read failure and reader completion. Pair is a separate connect-then-close that leaves no socket
 * open.
 */
using System;
using System.Threading;
using Android.Content;
using Android.OS;
using System.IO;
using System.ComponentModel;
using Java.Util;
using Android.Bluetooth;

namespace ElroRia
{
    public class BtDroidConnection : BtMobileConnection
    {
        private BluetoothDevice device;
        public BluetoothDevice DroidDevice
        {
            get { return device; }
            // Assigning the device also calls CreateIOHandles(false), the same call Start makes
            // after a successful connect.
            set {
                device = value;
                CreateIOHandles(false);
            }
        }

        #region Bluetooth Client Items

        protected override bool UsesReadBackgroundWorker => true;
        
        /// <summary>
        /// The fixed service UUID used for every RFCOMM socket this class opens, in both Pair and
        /// Start.
        /// </summary>
        readonly UUID ourServiceClassId = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");
        BluetoothSocket socket;
        BluetoothAdapter bluetoothAdapter = BluetoothAdapter.DefaultAdapter;

        #endregion

        /// <summary> Constructor sets up the basics for setting up the connection </summary>
        internal BtDroidConnection(MobileBluetoothDevice mobileDevice, BluetoothDevice inDevice, int myRefKey) : base(mobileDevice, myRefKey)
        {
            DroidDevice = inDevice;
        }

        /// <summary>
        /// Connected means only that a socket object is held; failed connects and Stop set it back
        /// to null, and no live-link check is made.
        /// </summary>
        public override bool IsConnected => socket != null;

        public override void StartMobile(int timesToTry)
        {
            Start(timesToTry);
        }

        internal void Pair()
        {
            // when Android pairs, it still does not report it to the app for several seconds
            // to get the app to see the paired device, try connecting
            // we are close, but it still needs to settle, so disconnect
            // Then it can be used.
            try
            {
                socket = DroidDevice.CreateRfcommSocketToServiceRecord(ourServiceClassId);
                socket.Connect();
            }
            catch (Exception)
            {
                if (socket != null)
                {
                    socket.Close();
                    socket = null;
                }
            }
            // The one-second wait runs whether the connect succeeded or threw, and any socket
            // still open is then closed, so Pair ends with socket null.
            Thread.Sleep(1000);
            if (socket != null)
            {
                socket.Close();
                socket = null;
            }
        }

        /// <summary>
        /// Blocks the calling thread; each attempt waits one second first, and failure is declared
        /// once tryCnt exceeds timesToTry, so timesToTry + 1 attempts are made. Example: timesToTry
        /// = 2 fails after attempts 1, 2 and 3, then raises OnDeviceConnectionFailed and clears
        /// readyToStart.
        /// </summary>
        internal void Start(int timesToTry)
        {
            Console.WriteLine("Starting Droid Connection");
            readyToStart = true;
            OnDeviceConnecting();
            bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            bluetoothAdapter.CancelDiscovery();
            int tryCnt = 0;
            bool keepTrying = true;
            while (keepTrying)
            {
                Thread.Sleep(1000);
                tryCnt++;
                // Cleared each pass so a socket left from the previous try is never taken for
                // success.
                socket = null;
                try
                {
                    bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
                    socket = DroidDevice.CreateRfcommSocketToServiceRecord(ourServiceClassId);
                    socket.Connect();
                }
                catch (Java.IO.IOException)
                {
                    // Only Java IO errors are caught and retried here; any other exception leaves
                    // the loop.
                    if (socket != null)
                    {
                        socket.Close();
                        socket = null;
                    }
                }

                if (socket != null)
                {
                    CreateIOHandles(false);
                    keepTrying = false;
                    Console.WriteLine("Connected on attempt " + tryCnt);
                }
                else
                {
                    if (tryCnt > timesToTry)
                    {
                        OnDeviceConnectionFailed();
                        readyToStart = false;
                        keepTrying = false;
                    }
                }
            }
        }


        /// <summary>
        /// The base-class start allows one retry, so two attempts in total by the loop above.
        /// </summary>
        protected override void Start()
        {
            Start(1);
        }

        protected override void Stop()
        {
            // ioOk is cleared first so the reader loop and later WriteBytes calls stop; the
            // null-conditional close tolerates Stop being called again.
            ioOk = false;
            readyToStart = false;
            socket?.Close();
            socket = null;
            CreateIOHandles(true);
            OnDeviceConnection(false);
        }

        /// <summary>
        /// Sends one byte at a time with an optional delay, for devices that cannot take bursts;
        /// the mutex keeps two messages from interleaving and is released however the write ends.
        /// </summary>
        protected override bool WriteBytes(byte[] array)
        {
            // Returns false without taking the mutex when IO is already down.
            if (!ioOk)
            {
                return false;
            }
            writeMutex.WaitOne();
            try
            {
                for (int i = 0; i < array.Length; i++)
                {
                    // A lost socket stops the connection.
                    if (socket == null || socket.OutputStream.CanWrite == false)
                    {
                        // Stop runs while the mutex is still held; the finally block still
                        // releases it on this early return.
                        Stop();
                        return false;
                    }
                    socket.OutputStream.Write(array, i, 1);  // write one byte and wait a little
                    Console.WriteLine("sending byte = " + array[i].ToString("X"));
                    // The delay follows every byte including the last, so a 4-byte message with a
                    // 10 ms delay takes at least 40 ms.
                    if (BetweenByteDelayMilliseconds > 0)
                    {
                        Thread.Sleep(BetweenByteDelayMilliseconds);
                    }
                }
            }
            finally
            {
                writeMutex.ReleaseMutex();
            }
            return true;
        }

        protected override void BackWorkerReaderRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Any end of the reader tears the connection down, even after the loop has already
            // called Stop.
            Stop();
            Console.WriteLine("BT_Class backWorkerReader thread termination");
        }

        protected override void BackWorkerReaderDoWork(object sender, DoWorkEventArgs e)
        {
            // One 4096-byte buffer is reused; only the count Read reports is queued.
            var buffer = new byte[4096];
            // ioOk is checked only between reads, so a Stop from elsewhere ends the loop once the
            // blocked Read returns or throws.
            while (ioOk)
            {
                try
                {
                    int dataLength = socket.InputStream.Read(buffer, 0, 4096);
                    // The whole chunk is queued under the mutex, so consumers holding the same
                    // mutex see each read as a whole.
                    ByteQueueMutex.WaitOne();
                    for (int i = 0; i < dataLength; i++)
                        ByteQueue.Enqueue(buffer[i]);
                    ByteQueueMutex.ReleaseMutex();
                }
                catch (Java.IO.IOException)
                {
                    // A read error stops the connection and leaves the loop; worker completion
                    // then calls Stop again.
                    Stop();
                    break;
                }
            }
        }
    }
}
