/*
 * Base view model for one Bluetooth device. It connects and disconnects through
 * AppSpecific.CommunicationManager, reacts to the status notifications and incoming messages that
 * DeviceManagerBase routes to it, and exposes connection and battery state as bindable properties.
 * Connecting is asynchronous: ConnectDevice only hands the device to the communication manager.
 * The device counts as connected only once a DiscoverySuccess or ConnectSuccess notification
 * reaches HandleStatusNotification. On connect, a repeating timer polls the battery, sends pings
 * and disconnects after inactivity, depending on which abstract settings the subclass supplies.
 * Request and reply exchanges share one expected-message slot, which HandleMessage fills and the
 * wait methods poll.
 */
using Xamarin.Forms;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using LorsaLio.AppStructure;
using Xamarin.Essentials;

namespace ElroRia
{
    /// <summary>
    /// In emulator mode, connect, disconnect, battery checks and exit handling return without
    /// contacting hardware, and SendMessage reports failure.
    /// </summary>
    public abstract class DeviceBaseViewModel : BaseViewModel
    {
        /// <summary>
        /// Battery icon file names. HandleMessage picks one per level byte, and the unknown icon is
        /// shown before any reading and after a disconnect has cleared the battery state.
        /// </summary>
        private const string ImageBatteryUnknown = "sys_battery_unknown.png";
        private const string ImageBattery0 = "sys_battery_0.png";
        private const string ImageBattery10 = "sys_battery_10.png";
        private const string ImageBattery20 = "sys_battery_20.png";
        private const string ImageBattery30 = "sys_battery_30.png";
        private const string ImageBattery40 = "sys_battery_40.png";
        private const string ImageBattery50 = "sys_battery_50.png";
        private const string ImageBattery60 = "sys_battery_60.png";
        private const string ImageBattery70 = "sys_battery_70.png";
        private const string ImageBattery80 = "sys_battery_80.png";
        private const string ImageBattery90 = "sys_battery_90.png";
        private const string ImageBattery100 = "sys_battery_100.png";
        /// <summary>
        /// Used for battery level code 11, whatever the actual charge.
        /// </summary>
        private const string ImageBatteryCharging = "sys_battery_20_charging.png";
        /// <summary>
        /// Status text shown at start and again after a disconnect or a failed connection attempt.
        /// </summary>
        private const string NotConnectedString = "Not connected";

        /// <summary>
        /// connectedColor colours the status while connected and the button while disconnected, and
        /// disconnectedColor does the reverse. The button therefore shows the colour of the state a
        /// press would switch to.
        /// </summary>
        private readonly Color connectedColor = Color.FromHex("21935B");
        private readonly Color disconnectedColor = Color.FromHex("FF0000");

        private string batteryStatusString = string.Empty;
        private string batteryStatusImage = ImageBatteryUnknown;
        private string connectionStatus = NotConnectedString;
        private bool isConnected;
        /// <summary>
        /// Updated by ResetLastActivityTime on connect and on sends not flagged as battery check or
        /// ping. Each timer tick compares it against InactivityDisconnectSeconds, so polls and
        /// pings never keep an idle connection alive.
        /// </summary>
        private DateTime lastActivityTime;
        /// <summary>
        /// Next due times for the battery poll and the ping. Null means that job is off, which is
        /// their state before StartTimer and after StopTimer.
        /// </summary>
        private DateTime? nextBatteryCheckTime;
        private DateTime? nextPingTime;
        /// <summary>
        /// Returned by the timer callback. Once it is false, Xamarin.Forms stops repeating the
        /// timer after that tick.
        /// </summary>
        private bool timerRunning;
        private string productName;
        private string deviceSerial;
        /// <summary>
        /// Set when a ping is sent, and cleared by any incoming message or negative
        /// acknowledgement. If it is still set when the next ping is due, the device has gone
        /// silent.
        /// </summary>
        private bool waitingForPingResponse;
        private readonly bool isEmulator;
        private readonly Guid guid;

        /// <summary>
        /// Message id that requests the battery level and also identifies the reply. Null disables
        /// both battery polling and battery reply decoding.
        /// </summary>
        protected abstract int? BatteryMessageId { get; }
        /// <summary>
        /// Seconds without activity before the timer disconnects the device. Null disables the
        /// inactivity check.
        /// </summary>
        protected abstract int? InactivityDisconnectSeconds { get; }
        /// <summary>
        /// Ping message and interval. Null disables pinging and slows the timer tick from 0.5 to 30
        /// seconds.
        /// </summary>
        protected abstract PingInfo WpfPingInformation { get; }
        /// <summary>
        /// Copied onto BluetoothDevice before each connect attempt.
        /// </summary>
        protected abstract int BetweenByteDelayMilliseconds { get; }

        /// <summary>
        /// DeviceKey starts null, so SendMessage refuses to send until a Connecting,
        /// DiscoverySuccess or ConnectSuccess notification supplies the key.
        /// </summary>
        protected DeviceBaseViewModel(MobileBluetoothDevice mobileDevice, bool isEmulator = false)
        {
            guid = Guid.NewGuid();
            this.isEmulator = isEmulator;
            BluetoothDevice = mobileDevice;
            DeviceKey = null;
            // The command toggles: pressing it connects when disconnected and disconnects when
            // connected.
            DeviceConnectCommand = new Command(
                (exec) =>
                {
                    HandleConnectButtonPressed();
                });
        }

        /// <summary>
        /// Raised at the very end of HandleDiscoverOrConnect, after status and battery state are
        /// updated, with the same notification arguments.
        /// </summary>
        public event EventHandler<StatusNotificationEventArgs> DeviceConnectedPassThrough;

        public ICommand DeviceConnectCommand { get; }
        public int StoredDeviceId { get; protected set; }

        /// <summary>
        /// Key the communication manager uses for this device. It is set from notifications and
        /// must be non-null for SendMessage to send.
        /// </summary>
        public int? DeviceKey { get; set; }

        public string ProductName
        {
            get => productName;
            private set
            {
                SetProperty(ref productName, value);
            }
        }

        public string DeviceSerial
        {
            get => deviceSerial;
            private set
            {
                SetProperty(ref deviceSerial, value);
                // SerialString is built from DeviceSerial for HID connections, so its binding is
                // refreshed here too.
                OnPropertyChanged("SerialString");
            }
        }

        public VersionInformation FirmwareVersion { get; private set; }

        public bool ShowConnectButton
        {
            get => !BluetoothDevice.IsHidConnection;
        }

        public string ConnectionButtonText
        {
            get
            {
                if (IsConnected)
                {
                    return "Disconnect";
                }
                else
                {
                    return "Connect";
                }
            }
        }

        public Color ConnectionButtonTextColor
        {
            get
            {
                if (IsConnected)
                {
                    return disconnectedColor;
                }
                else
                {
                    return connectedColor;
                }
            }
        }

        public Color ConnectionStatusColor
        {
            get
            {
                if (IsConnected)
                {
                    return connectedColor;
                }
                else
                {
                    return disconnectedColor;
                }
            }
        }

        public bool IsConnected
        {
            get => isConnected;
            set
            {
                // The three derived button and status properties depend only on IsConnected, so
                // their bindings are refreshed with it.
                SetProperty(ref isConnected, value);
                OnPropertyChanged("ConnectionButtonText");
                OnPropertyChanged("ConnectionButtonTextColor");
                OnPropertyChanged("ConnectionStatusColor");
            }
        }

        public string ConnectionStatus
        {
            get => connectionStatus;
            set
            {
                SetProperty(ref connectionStatus, value);
            }
        }

        public string BatteryStatusString
        {
            get => batteryStatusString;
            set
            {
                SetProperty(ref batteryStatusString, value);
            }
        }

        public string BatteryStatusImage
        {
            get => batteryStatusImage;
            set
            {
                SetProperty(ref batteryStatusImage, value);
            }
        }

        /// <summary>
        /// For HID connections, ProductName A and DeviceSerial 123 give "A : 123". Other
        /// connections show the Bluetooth name, and an empty string is returned when no device is
        /// set.
        /// </summary>
        public string SerialString
        {
            get
            {
                if (BluetoothDevice == null)
                {
                    return string.Empty;
                }
                if (BluetoothDevice.IsHidConnection)
                {
                    return $"{ProductName} : {DeviceSerial}";
                }
                else
                {
                    return BluetoothDevice.Name;
                }
            }
        }

        /// <summary>
        /// When true, battery polls are skipped and the timer sends no pings, although ping due
        /// times still advance.
        /// </summary>
        public bool ShouldSkipBatteryCheck { get; set; }

        public MobileBluetoothDevice BluetoothDevice { get; set; }

        /// <summary>
        /// Copied onto BluetoothDevice before connecting; the base value is null.
        /// </summary>
        protected virtual int? AllowedIdentificationAttemptsOverride => null;

        /// <summary>
        /// Single expectation slot shared by SendMessageAndWaitForReply and
        /// SendMessageAndRetryOnFail. HandleMessage sets the flag and payload when a message of
        /// ExpectedMessageType arrives, and starting a new wait replaces any earlier one.
        /// </summary>
        private int? ExpectedMessageType { get; set; }
        private bool IsExpectedMessageTypeReceived { get; set; }
        private byte[] ExpectedMessageReceivedPayload { get; set; }

        /// <summary>
        /// Checks run in order: emulator, already connected, no selected address, then missing
        /// permission. Each failure except emulator shows a message and returns. Success here means
        /// only that the device was handed to the communication manager; the connected state
        /// arrives later as a notification.
        /// </summary>
        public virtual async Task ConnectDevice()
        {
            try
            {
                if (isEmulator)
                {
                    return;
                }
                if (IsConnected)
                {
                    var userMessage = new UserMessage("Already Connected", true)
                    {
                        Image = UserMessageImage.Warning
                    };
                    AppSpecific.CallBackMethods.ShowUserMessage(userMessage);
                    return;
                }
                if (string.IsNullOrEmpty(BluetoothDevice?.Address))
                {
                    var userMessage = new UserMessage("Select device before connecting", true)
                    {
                        Image = UserMessageImage.Warning
                    };
                    AppSpecific.CallBackMethods.ShowUserMessage(userMessage);
                    return;
                }

                if (! await AppSpecific.CommunicationManager.HasPermissionToConnect())
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        var userMessage = new UserMessage("Unable to Connect. Go to app settings and enable nearby devices permission for this app.", true)
                        {
                            ShowLongToast = true
                        };
                        AppSpecific.CallBackMethods.ShowUserMessage(userMessage);
                    });
                    return;
                }

                // These settings must be on the device object before AddBluetoothDevice receives
                // it.
                BluetoothDevice.BetweenByteDelayMilliseconds = BetweenByteDelayMilliseconds;
                BluetoothDevice.AllowedIdentificationAttemptsOverride = AllowedIdentificationAttemptsOverride;
                // The add runs on a worker thread so the calling thread is not blocked while it
                // proceeds.
                await Task.Run(() =>
                {
                    return AppSpecific.CommunicationManager.AddBluetoothDevice(BluetoothDevice);
                });
            }
            catch (Exception ex)
            {
                // Exceptions go to the app's handler and are rethrown only when it does not report
                // them handled. The same pattern recurs throughout this class.
                if (!AppSpecific.CallBackMethods.HandleException(ex))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it. IsConnected is not changed here;
        /// HandleDisconnect applies the disconnected state when the Disconnected notification
        /// arrives.
        /// </summary>
        public async void DisconnectDevice()
        {
            try
            {
                if (isEmulator)
                {
                    return;
                }
                if (!IsConnected)
                {
                    var userMessage = new UserMessage("Not Connected", true)
                    {
                        Image = UserMessageImage.Warning
                    };
                    AppSpecific.CallBackMethods.ShowUserMessage(userMessage);
                    return;
                }

                await Task.Run(() =>
                {
                    AppSpecific.CommunicationManager.DisconnectBluetoothDevice(BluetoothDevice);
                });
            }
            catch (Exception ex)
            {
                if (!AppSpecific.CallBackMethods.HandleException(ex))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Waits one second before and one after the disconnect, and skips the disconnect when the
        /// device has an empty address. The timer also calls this after inactivity or an unanswered
        /// ping.
        /// </summary>
        public async void HandleExitOrDeviceChange()
        {
            try
            {
                if (isEmulator)
                {
                    return;
                }

                await Task.Delay(1000);
                if (BluetoothDevice != null && string.IsNullOrEmpty(BluetoothDevice.Address))
                {
                    return;
                }
                await Task.Run(() =>
                {
                    AppSpecific.CommunicationManager.DisconnectBluetoothDevice(BluetoothDevice);
                });
                await Task.Delay(1000);
            }
            catch (Exception ex)
            {
                if (!AppSpecific.CallBackMethods.HandleException(ex))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// DeviceManagerBase dispatches this on the main thread. Identity fields are copied before
        /// HandleDiscoverOrConnect because its battery check sends a message, and sending needs
        /// DeviceKey.
        /// </summary>
        public async void HandleStatusNotification(StatusNotificationEventArgs e)
        {
            try
            {
                switch (e.PassthroughNotification.StatusNotification)
                {
                    case DevComPassthroughStatusNotification.StatusNotifications.DiscoverySuccess:
                    case DevComPassthroughStatusNotification.StatusNotifications.ConnectSuccess:
                        {
                            DeviceKey = e.PassthroughNotification.DeviceKey;
                            ProductName = e.PassthroughNotification.ProductName;
                            DeviceSerial = e.PassthroughNotification.DeviceSerial;
                            FirmwareVersion = e.FirmwareVersion;
                            await HandleDiscoverOrConnect(e);

                            break;
                        }
                    case DevComPassthroughStatusNotification.StatusNotifications.Disconnected:
                        {
                            HandleDisconnect();
                            break;
                        }
                    case DevComPassthroughStatusNotification.StatusNotifications.Connecting:
                        {
                            // Connecting and ConnectionFailed are ignored once connected, so a
                            // late notification cannot overwrite a live connection's status or
                            // show a false failure.
                            if (!IsConnected)
                            {
                                HandleConnecting();
                                DeviceKey = e.PassthroughNotification.DeviceKey;
                                ConnectionStatus = "Connecting";
                            }

                            break;
                        }
                    case DevComPassthroughStatusNotification.StatusNotifications.ConnectionFailed:
                        {
                            if (!IsConnected)
                            {
                                HandleConnectionFailed();
                                ConnectionStatus = NotConnectedString;
                                var userMessage = new UserMessage("Failed to establish connection. Ensure device is powered on.", true)
                                {
                                    ShowLongToast = true,
                                    Image = UserMessageImage.Warning
                                };
                                AppSpecific.CallBackMethods.ShowUserMessage(userMessage);
                            }

                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                if (!AppSpecific.CallBackMethods.HandleException(ex))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Order matters here. The timer starts and IsConnected becomes true before the battery
        /// check, because CheckBatteryStatus only sends while connected. The activity time is reset
        /// only after the awaited battery reply, which can take about 5 seconds.
        /// </summary>
        public virtual async Task HandleDiscoverOrConnect(StatusNotificationEventArgs e)
        {
            try
            {
                ConnectionStatus = "Connected";
                StartTimer();
                IsConnected = true;
                OnPropertyChanged("DeviceSerial");
                await CheckBatteryStatus(waitForReply: true);
                ResetLastActivityTime();
                // The success toast is shown only for non-HID connections.
                if (!BluetoothDevice.IsHidConnection)
                {
                    var userMessage = new UserMessage($"Successfully connected to device {e.DeviceName}", true)
                    {
                        Image = UserMessageImage.Connected
                    };
                    AppSpecific.CallBackMethods.ShowUserMessage(userMessage);
                }
                DeviceConnectedPassThrough?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                if (!AppSpecific.CallBackMethods.HandleException(ex))
                {
                    throw;
                }
            }
        }

        protected abstract void HandleConnecting();

        protected abstract void HandleConnectionFailed();

        /// <summary>
        /// A negative acknowledgement still shows that the device responds, so it clears the
        /// pending ping just as a normal message does.
        /// </summary>
        public void HandleNegativeAckByte()
        {
            waitingForPingResponse = false;
        }

        /// <summary>
        /// Stops the timer before clearing IsConnected. The battery check that follows then finds
        /// the device disconnected and resets the battery text and icon to unknown without sending
        /// anything.
        /// </summary>
        public virtual void HandleDisconnect()
        {
            try
            {
                ConnectionStatus = NotConnectedString;
                StopTimer();
                IsConnected = false;
                _ = CheckBatteryStatus(false);
                AppSpecific.CallBackMethods.PlayEndBeepSound();
                var userMessage = new UserMessage("Device Disconnected", true)
                {
                    Image = UserMessageImage.Disconnected
                };
                AppSpecific.CallBackMethods.ShowUserMessage(userMessage);
            }
            catch (Exception ex)
            {
                if (!AppSpecific.CallBackMethods.HandleException(ex))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Any incoming message counts as a ping reply. A message matching ExpectedMessageType
        /// completes the current wait with its payload. A battery reply is also decoded afterwards,
        /// so one reply can satisfy a wait and update the display.
        /// </summary>
        public virtual void HandleMessage(DevComPassthroughMessage e)
        {
            waitingForPingResponse = false;
            if (ExpectedMessageType != null)
            {
                if (e.DataMessage.MessageType == ExpectedMessageType)
                {
                    IsExpectedMessageTypeReceived = true;
                    ExpectedMessageReceivedPayload = e.DataMessage.Payload;
                }
            }
            if (BatteryMessageId != null)
            {
                if (e.DataMessage.MessageType == BatteryMessageId)
                {
                    string newLevel = string.Empty;
                    // The first payload byte is the level: 0 is critical, 1 to 10 are tenths of
                    // charge, 11 is charging and 0xF0 is empty. Any other value leaves the icon
                    // unchanged and the text empty.
                    switch (Convert.ToInt32(e.DataMessage.Payload[0]))
                    {
                        case 0:
                            {
                                newLevel = "Battery Level Critical";
                                BatteryStatusImage = ImageBattery0;
                                // Critical and empty levels show a modal alert on the main thread;
                                // 10% and 20% only show a long toast.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Application.Current.MainPage.DisplayAlert("Low Battery", "Battery level critical. Plug in device immediately. Device will shut down soon.", "OK");
                                });
                                break;
                            }
                        case 1:
                            {
                                newLevel = "10%";
                                BatteryStatusImage = ImageBattery10;
                                var userMessage = new UserMessage($"{BluetoothDevice.Name} has 10% of battery remaining", true)
                                {
                                    ShowLongToast = true
                                };
                                AppSpecific.CallBackMethods.ShowUserMessage(userMessage);
                                break;
                            }
                        case 2:
                            {
                                newLevel = "20%";
                                BatteryStatusImage = ImageBattery20;
                                var userMessage = new UserMessage($"{BluetoothDevice.Name} has 20% of battery remaining", true)
                                {
                                    ShowLongToast = true
                                };
                                AppSpecific.CallBackMethods.ShowUserMessage(userMessage);
                                break;
                            }
                        case 3:
                            {
                                newLevel = "30%";
                                BatteryStatusImage = ImageBattery30;
                                break;
                            }
                        case 4:
                            {
                                newLevel = "40%";
                                BatteryStatusImage = ImageBattery40;
                                break;
                            }
                        case 5:
                            {
                                newLevel = "50%";
                                BatteryStatusImage = ImageBattery50;
                                break;
                            }
                        case 6:
                            {
                                newLevel = "60%";
                                BatteryStatusImage = ImageBattery60;
                                break;
                            }
                        case 7:
                            {
                                newLevel = "70%";
                                BatteryStatusImage = ImageBattery70;
                                break;
                            }
                        case 8:
                            {
                                newLevel = "80%";
                                BatteryStatusImage = ImageBattery80;
                                break;
                            }
                        case 9:
                            {
                                newLevel = "90%";
                                BatteryStatusImage = ImageBattery90;
                                break;
                            }
                        case 10:
                            {
                                newLevel = "100%";
                                BatteryStatusImage = ImageBattery100;
                                break;
                            }
                        case 11:
                            {
                                newLevel = "Charging";
                                BatteryStatusImage = ImageBatteryCharging;
                                break;
                            }
                        default:
                            {
                                if (Convert.ToInt32(e.DataMessage.Payload[0]) == 0xF0)
                                {
                                    newLevel = "Battery Empty";
                                    BatteryStatusImage = ImageBatteryUnknown;
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        Application.Current.MainPage.DisplayAlert("Low Battery", "Device shutting down due to low battery. Recharge before using again.", "OK");
                                    });
                                }

                                break;
                            }
                    }
                    // Two trailing spaces are kept in the text; for example, byte 7 gives "70%  ".
                    BatteryStatusString = $"{newLevel}  ";
                }
            }
        }

        public void ResetLastActivityTime()
        {
            lastActivityTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Records this device as MostRecentDevice first, so that DeviceManagerBase forwards
        /// notifications from a not-yet-known device key here.
        /// </summary>
        protected void HandleConnectButtonPressed()
        {
            try
            {
                AppSpecific.DeviceManager.MostRecentDevice = this;
                if (IsConnected)
                {
                    DisconnectDevice();
                }
                else
                {
                    _ = ConnectDevice();
                }
            }
            catch (Exception ex)
            {
                if (!AppSpecific.CallBackMethods.HandleException(ex))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns true once a message of expectedResponseId (default messageId) arrives and, if
        /// expectedPayload is given, its payload matches byte for byte. It polls every 10 ms up to
        /// 500 times, about 5 seconds, and returns false at once if sending fails or the connection
        /// drops.
        /// </summary>
        protected async Task<bool> SendMessageAndWaitForReply(int messageId,
            byte[] payload = null, int? expectedResponseId = null, byte[] expectedPayload = null, bool isBatteryCheckOrPing = false)
        {
            // The expectation is set before sending, so a reply that arrives immediately is still
            // recorded.
            ExpectedMessageType = expectedResponseId ?? messageId;
            IsExpectedMessageTypeReceived = false;
            ExpectedMessageReceivedPayload = null;
            if (!isBatteryCheckOrPing)
            {
                ResetLastActivityTime();
            }
            if (!SendMessage(messageId, payload, isBatteryCheckOrPing))
            {
                ExpectedMessageType = null;
                IsExpectedMessageTypeReceived = false;
                ExpectedMessageReceivedPayload = null;
                return false;
            }
            int counter = 0;
            while (!IsExpectedMessageTypeReceived && counter < 500)
            {
                if (!IsConnected)
                {
                    ExpectedMessageType = null;
                    IsExpectedMessageTypeReceived = false;
                    ExpectedMessageReceivedPayload = null;
                    return false;
                }
                await Task.Delay(10);
                counter++;
            }

            if (counter == 500)
            {
                // The id is shown as two hex digits; for example, 26 becomes "1A".
                var msgTypeString = ExpectedMessageType == null ? "null" : ((int)ExpectedMessageType).ToString("X2");

                var userMessage = new UserMessage("Timed out waiting for message id: " + msgTypeString, true)
                {
                    IgnoreIfNotToast = true,
                    Image = UserMessageImage.Warning
                };
                AppSpecific.CallBackMethods.ShowUserMessage(userMessage);
                return false;
            }
            if (expectedPayload != null)
            {
                // A differing length counts as a mismatch before any byte is compared.
                bool payloadMismatch = expectedPayload.Length != ExpectedMessageReceivedPayload.Length;
                if (!payloadMismatch)
                {
                    for (int i = 0; i < expectedPayload.Length; i++)
                    {
                        if (expectedPayload[i] != ExpectedMessageReceivedPayload[i])
                        {
                            payloadMismatch = true;
                        }
                    }
                }

                if (payloadMismatch)
                {
                    var msgTypeString = ExpectedMessageType == null ? "null" : ((int)ExpectedMessageType).ToString("X2");
                    var userMessage = new UserMessage("Unexpected payload received for message id: " + msgTypeString, true)
                    {
                        IgnoreIfNotToast = true,
                        Image = UserMessageImage.Warning
                    };
                    AppSpecific.CallBackMethods.ShowUserMessage(userMessage);
                    return false;
                }
            }
            // Clearing the slot stops HandleMessage from recording further payloads for this
            // message type.
            ExpectedMessageType = null;
            IsExpectedMessageTypeReceived = false;
            ExpectedMessageReceivedPayload = null;

            return true;
        }

        /// <summary>
        /// Resends messageId on each attempt until the reply arrives, for at most
        /// sendAttemptsAllowed attempts. With the defaults, 250 / 10 gives 25 polls of 10 ms per
        /// attempt, and 20 attempts give about 5 seconds. Unlike SendMessageAndWaitForReply, it
        /// checks no payload.
        /// </summary>
        protected async Task<bool> SendMessageAndRetryOnFail(int messageId, int? expectedResponseId = null,
            int timePerAttemptMilliseconds = 250, int sendAttemptsAllowed = 20)
        {
            ExpectedMessageType = expectedResponseId ?? messageId;
            IsExpectedMessageTypeReceived = false;
            ResetLastActivityTime();

            // Once the reply is received, the loop will stop, allowing us to shotgun this! Only need overall 1 successful
            int countPerAttempt = timePerAttemptMilliseconds / 10;
            int sendAttemptCount = 0;
            bool valueReceived = false;
            while (!valueReceived && sendAttemptCount < sendAttemptsAllowed)
            {
                if (!SendMessage(messageId))
                {
                    ExpectedMessageType = null;
                    IsExpectedMessageTypeReceived = false;
                    ExpectedMessageReceivedPayload = null;
                    return false;
                }
                sendAttemptCount++;
                int counter = 0;
                while (!IsExpectedMessageTypeReceived && counter < countPerAttempt)
                {
                    if (!IsConnected)
                    {
                        ExpectedMessageType = null;
                        IsExpectedMessageTypeReceived = false;
                        ExpectedMessageReceivedPayload = null;
                        return false;
                    }
                    await Task.Delay(10);
                    counter++;
                }
                // If the inner loop ended before its limit, the flag was seen.
                if (counter < countPerAttempt)
                {
                    valueReceived = true;
                }
            }
            if (!valueReceived)
            {
                var msgTypeString = ExpectedMessageType == null ? "null" : ((int)ExpectedMessageType).ToString("X2");
                var userMessage = new UserMessage("Timed out waiting for message id: " + msgTypeString, true)
                {
                    IgnoreIfNotToast = true,
                    Image = UserMessageImage.Warning
                };
                AppSpecific.CallBackMethods.ShowUserMessage(userMessage);
            }

            return valueReceived;
        }

        /// <summary>
        /// Returns false without sending for an emulator or for a device with no key yet. True
        /// means only that the message was handed to the communication manager, not that it
        /// arrived.
        /// </summary>
        protected bool SendMessage(int messageId, byte[] payload = null, bool isBatteryCheckOrPing = false)
        {
            if (isEmulator)
            {
                return false;
            }

            if (DeviceKey == null)
            {
                return false;
            }

            if (!isBatteryCheckOrPing)
            {
                ResetLastActivityTime();
            }

            AppSpecific.CommunicationManager.SendMessage((int)DeviceKey, messageId, payload);

            return true;
        }

        /// <summary>
        /// Compares MicroId, then Year, Month and Day, stopping at the first field that differs.
        /// Returns true only when the current version is lower. For example, equal MicroId and Year
        /// with Month 5 against 6 gives true; all fields equal gives false.
        /// </summary>
        protected bool IsUpdateNeeded(VersionInformation currentVersion, VersionInformation latestVersion)
        {
            if (currentVersion.MicroId > latestVersion.MicroId)
            {
                return false;
            }
            else if (currentVersion.MicroId < latestVersion.MicroId)
            {
                return true;
            }

            if (currentVersion.Year > latestVersion.Year)
            {
                return false;
            }
            else if (currentVersion.Year < latestVersion.Year)
            {
                return true;
            }

            if (currentVersion.Month > latestVersion.Month)
            {
                return false;
            }
            else if (currentVersion.Month < latestVersion.Month)
            {
                return true;
            }

            if (currentVersion.Day > latestVersion.Day)
            {
                return false;
            }
            else if (currentVersion.Day < latestVersion.Day)
            {
                return true;
            }

            return false; // Identical
        }

        /// <summary>
        /// With waitForReply, the call waits through SendMessageAndWaitForReply; either way,
        /// HandleMessage decodes the reply. When the early checks pass but the device is
        /// disconnected, this only resets the battery display.
        /// </summary>
        protected async Task CheckBatteryStatus(bool waitForReply = false)
        {
            try
            {
                if (isEmulator)
                {
                    return;
                }

                if (BatteryMessageId == null)
                {
                    return;
                }

                if (ShouldSkipBatteryCheck)
                {
                    return;
                }

                if (IsConnected)
                {
                    if (waitForReply)
                    {
                        _ = await SendMessageAndWaitForReply(((int)BatteryMessageId), isBatteryCheckOrPing: true);
                    }
                    else
                    {
                        _ = SendMessage(((int)BatteryMessageId), isBatteryCheckOrPing: true);
                    }
                }
                else
                {
                    BatteryStatusString = string.Empty;
                    BatteryStatusImage = ImageBatteryUnknown;
                }
            }
            catch (Exception ex)
            {
                if (!AppSpecific.CallBackMethods.HandleException(ex))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Starts only if there is work: battery polling, or, for non-HID connections, an
        /// inactivity limit or pinging. It ticks every 0.5 s when ping info exists and every 30 s
        /// otherwise. Battery polls run every 60 s, and the first poll and first ping are due one
        /// interval after start.
        /// </summary>
        private void StartTimer()
        {
            bool startTimer = false;
            if (BatteryMessageId != null)
            {
                startTimer = true;
            }
            if (!BluetoothDevice.IsHidConnection)
            {
                if ((InactivityDisconnectSeconds != null) || (WpfPingInformation != null))
                {
                    startTimer = true;
                }
            }
            if (!startTimer)
            {
                return;
            }

            double checkInterval = WpfPingInformation == null ? 30 : 0.5;
            int batteryCheckIntervalSeconds = 60;

            timerRunning = true;
            // A ping left unanswered by an earlier connection does not count against this one.
            waitingForPingResponse = false;
            DateTime now = DateTime.UtcNow;
            if (BatteryMessageId != null)
            {
                nextBatteryCheckTime = now.AddSeconds(batteryCheckIntervalSeconds);
            }
            if ((WpfPingInformation != null) && (!BluetoothDevice.IsHidConnection))
            {
                nextPingTime = now.AddSeconds(WpfPingInformation.PingIntervalSeconds);
            }

            // Captured by this timer's callback, so the inactivity disconnect is requested at most
            // once per started timer.
            bool disconnectTimeoutHandled = false;

            Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(checkInterval),
                () =>
                {
                    DateTime tickTime = DateTime.UtcNow;
                    if (IsConnected)
                    {
                        // This check is not limited to non-HID connections, so it also runs for an
                        // HID device whose timer was started for battery polling.
                        if (InactivityDisconnectSeconds != null)
                        {
                            // Duration() keeps the gap positive. For example, with 300 s allowed
                            // and a 30 s tick, the disconnect fires on the first tick more than
                            // 300 s after the last activity.
                            TimeSpan timespanSinceActivity = tickTime.Subtract(lastActivityTime).Duration();
                            if ((timespanSinceActivity.TotalSeconds > InactivityDisconnectSeconds)
                                && !disconnectTimeoutHandled)
                            {
                                HandleExitOrDeviceChange();
                                disconnectTimeoutHandled = true;
                            }
                        }
                    }

                    // Battery polls do not wait for a reply; HandleMessage decodes the reply
                    // whenever it arrives.
                    if (nextBatteryCheckTime != null)
                    {
                        if (tickTime > nextBatteryCheckTime)
                        {
                            nextBatteryCheckTime = tickTime.AddSeconds(batteryCheckIntervalSeconds);
                            _ = CheckBatteryStatus();
                        }
                    }
                    if (nextPingTime != null)
                    {
                        if (tickTime > nextPingTime)
                        {
                            // The previous ping got no message back within a full interval, so the
                            // connection is treated as lost. For example, with a 5 s interval, a
                            // ping sent at 5 s that is still unanswered at the first tick after 10
                            // s triggers the disconnect.
                            if (waitingForPingResponse)
                            {
                                StopTimer();
                                HandleExitOrDeviceChange();
                            }
                            else
                            {
                                nextPingTime = tickTime.AddSeconds(WpfPingInformation.PingIntervalSeconds);
                                // With ShouldSkipBatteryCheck set, no ping is sent and none is
                                // awaited, so the device cannot be dropped for silence.
                                if (!ShouldSkipBatteryCheck)
                                {
                                    _ = SendMessage(WpfPingInformation.PingMessageId, isBatteryCheckOrPing: true);
                                    waitingForPingResponse = true;
                                }
                            }
                        }
                    }
                    // Keeps repeating until StopTimer clears timerRunning.
                    return timerRunning;
                });
        }

        /// <summary>
        /// Nulling the due times makes any tick that still runs skip battery and ping work.
        /// </summary>
        private void StopTimer()
        {
            timerRunning = false;
            nextBatteryCheckTime = null;
            nextPingTime = null;
        }
    }
}
