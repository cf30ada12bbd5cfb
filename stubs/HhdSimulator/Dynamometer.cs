// Stand-in for the hand-held dynamometer (HHD) itself: a Bluetooth device on the stand-in Android
// that speaks ElroRia's wire framing through ElroRia's own framing code and answers the app's
// messages from its own state: battery, lock, force units, nine custom settings, the force applied
// to it, its Start and Clear buttons and the tests saved on it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Android.Bluetooth;
using ElroRia;

namespace HhdSimulator
{
    public class Dynamometer
    {
        public const string DefaultName = "HHD-01165A-0001";
        private const int SampleMilliseconds = 25;
        private const int TestZero = 40000;
        private const int TestSlopeHundredths = 1000;

        private static int devicesMade;

        private readonly object stateLock = new object();
        private readonly object writeLock = new object();
        private readonly byte[][] settingNames = new byte[10][];
        private readonly byte[][] settingDetails = new byte[10][];
        private readonly List<byte[]> savedTests = new List<byte[]>();
        private byte[] globalSetting = { 0x20 };
        private BluetoothDevice device;
        private Stream link;
        private bool streaming;
        private int streamRun;
        private bool listeningForStart;
        private bool showingClearLabels;
        private double appliedPounds;
        private double zeroPounds;
        private int garblePosition;

        /// <summary>A new HHD, not yet in range, in pounds, with the app's seeded custom settings.</summary>
        public Dynamometer(string name = DefaultName)
        {
            int number = Interlocked.Increment(ref devicesMade);
            Name = name;
            Address = $"00:11:65:A0:{number >> 8:X2}:{number & 0xFF:X2}";
            for (int n = 1; n <= 9; n++)
            {
                settingNames[n] = new[] { (byte)n }.Concat(Padded("Custom Settings " + n, 23)).Concat(Padded("Custm" + n, 9)).ToArray();
                settingDetails[n] = new byte[] { (byte)n, 0x6E, 0x07, 0x1E, 0x00, 0x05, 0x00, 0x00, 0x0A, 0x04, 0x02, 0x08 };
            }
        }

        public string Name { get; }

        public string Address { get; }

        /// <summary>0 critical, 1..10 tenths of full charge, 11 charging, 0xF0 empty.</summary>
        public int BatteryLevel { get; set; } = 10;

        public bool Locked { get; set; }

        public bool IsConnected => link != null;

        public bool IsStreaming => streaming;

        /// <summary>When the HHD last received a message from the app (UTC).</summary>
        public DateTime LastHeard { get; private set; }

        /// <summary>Pounds, Newtons, KilogramsForce or Kilopascals, from the global setting's unit bits.</summary>
        public string ForceUnits
        {
            get
            {
                switch (globalSetting[0] & 0x30)
                {
                    case 0x10: return "Newtons";
                    case 0x20: return "Pounds";
                    case 0x30: return "KilogramsForce";
                    default: return "Kilopascals";
                }
            }
        }

        /// <summary>Puts the HHD in Bluetooth range (again), bonded to the tablet or not.</summary>
        public void PutInRange(bool bonded = true)
        {
            device = BluetoothAdapter.DefaultAdapter.PutInRange(Address, Name, bonded, Accept);
        }

        /// <summary>Switches the HHD off: its link drops and it cannot be reached until put in range again.</summary>
        public void SwitchOff()
        {
            device?.GoOutOfRange();
        }

        /// <summary>The force on the HHD's pad, streamed (less the zero) while it streams.</summary>
        public void ApplyForce(double pounds)
        {
            appliedPounds = pounds;
        }

        /// <summary>While the app listens for it, the Start button reports 0x80 and starts streaming.</summary>
        public void PressStart()
        {
            lock (stateLock)
            {
                if (!listeningForStart)
                {
                    return;
                }
                listeningForStart = false;
            }
            Send(0x80, null);
            StartStreaming();
        }

        /// <summary>While the Clear labels show, the Clear button reports 0x7C.</summary>
        public void PressClear()
        {
            lock (stateLock)
            {
                if (!showingClearLabels)
                {
                    return;
                }
                showingClearLabels = false;
            }
            Send(0x7C, null);
        }

        /// <summary>
        /// Saves a test on the HHD: one force per 25 ms sample, taken at date, with settingNumber 0
        /// for the default setting or 1..9 for a custom setting. Returns the test's number.
        /// </summary>
        public int AddSavedTest(IList<double> forcesInPounds, DateTime date, int settingNumber)
        {
            var samples = forcesInPounds.Select(f => (int)Math.Round(TestZero - f * TestSlopeHundredths / 100.0)).ToList();
            int peak = forcesInPounds.Count == 0 ? -1 : forcesInPounds.IndexOf(forcesInPounds.Max());
            lock (stateLock)
            {
                int number = savedTests.Count + 1;
                var test = new List<byte>();
                test.AddRange(Word(number));
                test.AddRange(Word(samples.Count));
                test.AddRange(Word(peak < 0 ? TestZero : samples[peak]));
                test.AddRange(Word(peak + 1));
                test.AddRange(Word(TestZero));
                test.Add(TestSlopeHundredths / 100);
                test.Add(TestSlopeHundredths % 100);
                test.Add((byte)(settingNumber + 1));
                test.Add((byte)((globalSetting[0] >> 4) & 0x03));
                test.AddRange(new[] { date.Month, date.Day, date.Year % 100, date.Hour, date.Minute, date.Second }.Select(v => (byte)(v / 10 << 4 | v % 10)));
                foreach (var sample in samples)
                {
                    test.AddRange(Word(sample));
                }
                savedTests.Add(test.ToArray());
                return number;
            }
        }

        /// <summary>A custom setting (1..9) as the HHD holds it: name, abbreviation and the 12 detail bytes.</summary>
        public (string Name, string Abbreviation, byte[] Details) GetCustomSetting(int number)
        {
            lock (stateLock)
            {
                var name = settingNames[number];
                return (Text(name.Skip(1).Take(22)), Text(name.Skip(24).Take(8)), settingDetails[number].ToArray());
            }
        }

        /// <summary>Line noise: one byte of the next frame the HHD receives arrives changed.</summary>
        public void GarbleNextMessage()
        {
            garblePosition = 1;
        }

        private void Accept(Stream stream)
        {
            lock (stateLock)
            {
                link = stream;
            }
            new Thread(() => Read(stream)) { IsBackground = true }.Start();
        }

        private void Read(Stream stream)
        {
            var framing = new DevComFraming();
            framing.MessageReceived += (sender, message) => Answer(message.MessageType, message.Payload);
            framing.DamagedFrameReceived += (sender, e) => Write(stream, new[] { DevComFraming.NakByte });
            var buffer = new byte[4096];
            try
            {
                while (true)
                {
                    int count = stream.Read(buffer, 0, buffer.Length);
                    for (int i = 0; i < count; i++)
                    {
                        framing.AddByte(Garble(buffer[i]));
                    }
                }
            }
            catch (Java.IO.IOException)
            {
            }
            lock (stateLock)
            {
                if (link == stream)
                {
                    link = null;
                    streaming = false;
                    listeningForStart = false;
                    showingClearLabels = false;
                }
            }
        }

        /// <summary>Changes the fifth byte of a frame: its first payload byte, or its checksum.</summary>
        private byte Garble(byte b)
        {
            if (garblePosition == 0 || (garblePosition == 1 && b != DevComFraming.StartByte))
            {
                return b;
            }
            if (garblePosition++ < 5)
            {
                return b;
            }
            garblePosition = 0;
            return (byte)~b;
        }

        private void Answer(int messageId, byte[] payload)
        {
            LastHeard = DateTime.UtcNow;
            int n = payload.Length > 0 ? payload[0] : 0;
            switch (messageId)
            {
                case 0x61:
                    Send(0x61, new[] { (byte)BatteryLevel });
                    break;
                case 0x77:
                    Send(0x77, new[] { (byte)(Locked ? 0x00 : 0x01) });
                    break;
                case 0x74:
                    Send(0x74, null);
                    break;
                case 0x51:
                    Send(0x51, globalSetting);
                    break;
                case 0x54:
                    globalSetting = payload;
                    Send(0x51, globalSetting);
                    break;
                case 0x70:
                case 0x72:
                    if (n >= 1 && n <= 9)
                    {
                        lock (stateLock)
                        {
                            (messageId == 0x70 ? settingNames : settingDetails)[n] = payload;
                        }
                        Send(messageId, new[] { (byte)n });
                    }
                    break;
                case 0x71:
                case 0x73:
                    if (n >= 1 && n <= 9)
                    {
                        Send(messageId, (messageId == 0x71 ? settingNames : settingDetails)[n]);
                    }
                    break;
                case 0xC5:
                    StartStreaming();
                    break;
                case 0xC6:
                    lock (stateLock)
                    {
                        streaming = false;
                        listeningForStart = false;
                    }
                    Send(0xC6, null);
                    break;
                case 0x78:
                    listeningForStart = true;
                    Send(0x78, null);
                    break;
                case 0x7E:
                case 0x7F:
                    showingClearLabels = messageId == 0x7E;
                    if (showingClearLabels)
                    {
                        Send(0x7E, null);
                    }
                    break;
                case 0x7A:
                    zeroPounds = appliedPounds;
                    Send(0x7A, null);
                    break;
                case 0x58:
                    Send(0x58, new[] { (byte)SavedTests().Count });
                    break;
                case 0x52:
                    Send(0x52, SavedTests().SelectMany(t => t.Take(2)).ToArray());
                    break;
                case 0x53:
                    var test = SavedTests().FirstOrDefault(t => payload.Length >= 2 && t[0] == payload[0] && t[1] == payload[1]);
                    if (test != null)
                    {
                        Send(0x53, test);
                    }
                    break;
                case 0x59:
                    var tests = SavedTests();
                    Send(0x58, new[] { (byte)tests.Count });
                    foreach (var savedTest in tests)
                    {
                        Send(0x53, savedTest);
                    }
                    Send(0x59, null);
                    break;
            }
        }

        /// <summary>Sends the force 40 times a second, in pounds as ASCII ending with 0x0D, until stopped.</summary>
        private void StartStreaming()
        {
            int run;
            lock (stateLock)
            {
                if (streaming)
                {
                    return;
                }
                streaming = true;
                run = ++streamRun;
            }
            new Thread(() =>
            {
                var clock = Stopwatch.StartNew();
                for (long sample = 1; streaming && run == streamRun; sample++)
                {
                    var force = (appliedPounds - zeroPounds).ToString("0.0#", CultureInfo.InvariantCulture);
                    Send(0xC1, Encoding.ASCII.GetBytes(force + "\r"));
                    long wait = sample * SampleMilliseconds - clock.ElapsedMilliseconds;
                    if (wait > 0)
                    {
                        Thread.Sleep((int)wait);
                    }
                }
            }) { IsBackground = true }.Start();
        }

        private List<byte[]> SavedTests()
        {
            lock (stateLock)
            {
                return savedTests.ToList();
            }
        }

        private void Send(int messageId, byte[] payload)
        {
            var stream = link;
            if (stream != null)
            {
                Write(stream, DevComFraming.CreateFrame(messageId, payload));
            }
        }

        private void Write(Stream stream, byte[] bytes)
        {
            try
            {
                lock (writeLock)
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Java.IO.IOException)
            {
                // The link dropped; the reader notices and clears it.
            }
        }

        private static byte[] Word(int value) => new[] { (byte)(value >> 8), (byte)value };

        private static IEnumerable<byte> Padded(string text, int length) =>
            Encoding.ASCII.GetBytes(text).Concat(Enumerable.Repeat((byte)0xFF, length)).Take(length);

        private static string Text(IEnumerable<byte> bytes) => Encoding.ASCII.GetString(bytes.Where(b => b != 0xFF).ToArray());
    }
}
