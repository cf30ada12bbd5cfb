/*
 * Drives a Bluetooth hand-held dynamometer. HandleMessage sends each incoming message type to a
 * handler, which either stores state or raises an event. The command methods send request codes,
 * and their replies come back through that same dispatch. On connect, HandleDiscoverOrConnect runs
 * a fixed sequence: unlock check, streaming screen, global setting read, force unit
 * reconciliation, then the app-to-hardware setting comparison under a busy popup. Zeroing pairs a
 * 0x7A request with a timer that fails the zero if the 0x7A reply has not cleared IsZeroing within
 * about five seconds.
 */
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.Devices.SettingInterpreters;
using HHDApp.DranoNex;
using HHDApp.Pages;
using HHDApp.Pages.ForceUnitsDifferPopup;
using HHDApp.Pages.TrialDownloadResultPage;
using HHDApp.SelectionHelpers;
using HHDApp.SettingSynchronizer;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.ContactSupport;
using LorsaLio.Data;
using ElroRia;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace HHDApp.Devices
{
    /// <summary>
    /// Its public events let pages consume force readings, button presses, setting payloads and
    /// downloaded tests without handling raw messages.
    /// </summary>
    public class HandHeldDynamometerViewModel : DeviceBaseViewModel
    {
        #region Events

        /// <summary>
        /// Raised once per 0xC1 message, carrying the force parsed from that message's ASCII text.
        /// </summary>
        public event EventHandler<double> ForceReceived;
        public event EventHandler<byte[]> SettingNameReceived;
        public event EventHandler<byte[]> SettingDetailsReceived;
        /// <summary>
        /// Carries only the first payload byte of a 0x58 reply, so the count ranges from 0 to 255.
        /// </summary>
        public event EventHandler<int> TestCountReceived;
        public event EventHandler<byte[]> TestListReceived;
        /// <summary>
        /// Each 0x53 reply is wrapped in a new TrialDownloadResultViewModel built from the raw
        /// payload.
        /// </summary>
        public event EventHandler<TrialDownloadResultViewModel> TestDataReceived;
        public event EventHandler TestRetrievalCompleted;
        public event EventHandler StartButtonPressReceived;
        public event EventHandler ClearButtonPressReceived;

        #endregion

        #region Properties

        public static List<HHDSettingOption> HardwareSettings { get; set; }

        public Color DeviceBarBackgroundColor
            => IsConnected ? Color.FromHex("2A6390") : Color.FromHex("7A0000");

        public ICommand ZeroDeviceCommand { get; }

        /// <summary>
        /// Set only by a 0x77 reply: 0x01 unlocks, 0x00 locks, and any other byte leaves the value
        /// unchanged.
        /// </summary>
        public bool HardwareUnlocked { get; private set; }

        /// <summary>
        /// True only while connected and after the finally block of HandleDiscoverOrConnect has
        /// marked the comparison done.
        /// </summary>
        public bool ConnectedAndCompared => IsConnected && SettingComparisonCompleted;

        private bool settingComparisonCompleted;
        public bool SettingComparisonCompleted
        {
            get => settingComparisonCompleted;
            private set
            {
                SetProperty(ref settingComparisonCompleted, value);
                // ConnectedAndCompared is computed, so its change has to be raised here by hand
                // whenever this flag changes.
                OnPropertyChanged(nameof(ConnectedAndCompared));
            }
        }

        /// <summary>
        /// Overwritten by every 0x51 reply; on an emulator no 0x51 is requested on connect, so it
        /// can remain NotSelected.
        /// </summary>
        public ForceUnitsEnum HardwareForceUnits { get; set; } = ForceUnitsEnum.NotSelected;

        private bool deviceZeroed;
        /// <summary>
        /// Cleared when a zero starts and set again only when the 0x7A reply arrives.
        /// </summary>
        public bool DeviceZeroed
        {
            get => deviceZeroed;
            private set => SetProperty(ref deviceZeroed, value);
        }

        private bool isZeroing;
        /// <summary>
        /// Guards ZeroDevice against overlapping requests and tells the fail timer whether to keep
        /// counting; the 0x7A reply, the timer timeout and each new connect clear it.
        /// </summary>
        public bool IsZeroing
        {
            get => isZeroing;
            private set => SetProperty(ref isZeroing, value);
        }

        private bool isStreaming;
        public bool IsStreaming
        {
            get => isStreaming;
            private set => SetProperty(ref isStreaming, value);
        }

        protected override int? BatteryMessageId => 97;

        protected override int BetweenByteDelayMilliseconds => 0;

        protected override int? InactivityDisconnectSeconds => 15 * 60; // 15 minutes

        protected override PingInfo WpfPingInformation => null;

        /// <summary>
        /// The last 0x51 payload, kept so SendGlobalForceUnits can write it back with only the unit
        /// bits changed; null until the first 0x51 reply.
        /// </summary>
        private byte[] GlobalSettingsPayload { get; set; }

        #endregion

        /// <summary>
        /// When storedDeviceId is given it becomes StoredDeviceId; HandleDiscoverOrConnect
        /// reassigns StoredDeviceId from the repository on each successful unlocked connect.
        /// </summary>
        public HandHeldDynamometerViewModel(MobileBluetoothDevice mobileDevice, int? storedDeviceId = null)
            : base(mobileDevice, false)
        {
            if (storedDeviceId != null)
            {
                StoredDeviceId = (int)storedDeviceId;
            }

            ZeroDeviceCommand = new Command(
                (exec) =>
                {
                    try
                    {
                        // A press flagged by CheckForMultiplePresses is dropped, so rapid taps do
                        // not send extra zero requests.
                        if (ApplicationHelpers.CheckForMultiplePresses(nameof(HandHeldDynamometerViewModel), 1000))
                        {
                            return;
                        }

                        ZeroDevice();
                    }
                    catch (Exception e)
                    {
                        // Exceptions the app-level handler does not accept are rethrown with their
                        // stack intact.
                        if (!ApplicationHelpersLocal.HandleException(e))
                        {
                            throw;
                        }
                    }
                });
        }

        /// <summary>
        /// Clears the flag before connecting, so ConnectedAndCompared stays false until the new
        /// connection has finished its comparison.
        /// </summary>
        public void ConnectCommandPassthrough()
        {
            SettingComparisonCompleted = false; // Needed so the ConnectAndCompared is accurate.
            DeviceConnectCommand.Execute(null);
        }

        #region Message Handlers

        public override void HandleMessage(DevComPassthroughMessage e)
        {
            // The base class handles its own message types first; types not listed in this switch
            // fall to the empty default.
            base.HandleMessage(e);

            switch (e.DataMessage.MessageType)
            {
                case 0x51: // Global Setting
                    HandleGlobalSetting(e.DataMessage.Payload);
                    break;
                case 0x52: // Test List
                    HandleTestListReceived(e.DataMessage.Payload);
                    break;
                case 0x53: // Saved Test
                    HandleTestDataReceived(e.DataMessage.Payload);
                    break;
                case 0x58: // Test Data Count
                    HandleTestCountReceived(e.DataMessage.Payload);
                    break;
                case 0x59: // Test Count and Saved Tests
                    HandleRetrieveTestDataCompleted();
                    break; 
                // 0x71 and 0x73 arrive as replies to the per-setting requests that
                // RetrieveCustomSettings sends.
                case 0x71:
                    HandleSettingNameReceived(e.DataMessage.Payload);
                    break;
                case 0x73:
                    HandleSettingDetailsReceived(e.DataMessage.Payload);
                    break;
                case 0x77:
                    // Only the first payload byte carries the lock status.
                    HandleUnlockMessage(e.DataMessage.Payload[0]);
                    break;
                case 0x7A:
                    // Reply to the zero request. Clearing IsZeroing here makes the fail timer stop
                    // on its next tick.
                    ApplicationHelpers.NotifyUser("Zero calculated.",
                        false,
                        false);
                    IsZeroing = false;
                    DeviceZeroed = true;
                    break;
                // 0x7C and 0x7D both count as a clear-button press.
                case 0x7C:
                case 0x7D:
                    HandleClearButtonPress();
                    break;
                case 0x80:
                    HandleStartButtonPress();
                    break;

                case 0xC1:
                    // A streamed force reading.
                    HandleForceReceived(e.DataMessage.Payload);
                    break;
                default:
                    break;
            }
        }

        private void HandleGlobalSetting(byte[] payload)
        {
            // Stored before it is interpreted, so a later SendGlobalForceUnits edits this exact
            // payload.
            GlobalSettingsPayload = payload;

            HardwareForceUnits = GlobalSettingInterpreter.HandleSettingReceived(payload);
        }

        private void HandleTestListReceived(byte[] payload)
        {
            TestListReceived?.Invoke(this, payload);
        }

        private void HandleTestCountReceived(byte[] payload)
        {
            TestCountReceived?.Invoke(this, payload[0]);
        }

        private void HandleTestDataReceived(byte[] payload)
        {
            TestDataReceived?.Invoke(this, new TrialDownloadResultViewModel(payload));
        }

        private void HandleRetrieveTestDataCompleted()
        {
            TestRetrievalCompleted?.Invoke(this, EventArgs.Empty);
        }

        private void HandleSettingNameReceived(byte[] payload)
        {
            SettingNameReceived?.Invoke(this, payload);
        }

        private void HandleSettingDetailsReceived(byte[] payload)
        {
            SettingDetailsReceived?.Invoke(this, payload);
        }

        private void HandleUnlockMessage(byte lockStatus)
        {
            switch (lockStatus)
            {
                case 0x00:
                    HardwareUnlocked = false;
                    break;
                case 0x01:
                    HardwareUnlocked = true;
                    break;
            }
        }

        private void HandleStartButtonPress()
        {
            StartButtonPressReceived?.Invoke(this, EventArgs.Empty);
        }

        private void HandleClearButtonPress()
        {
            ClearButtonPressReceived?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Commands

        public void StartDataStream()
        {
            // IsStreaming turns true before the send and no reply is awaited, so it reflects the
            // request rather than a confirmation.
            IsStreaming = true;
            SendMessage(0xC5);
        }

        public async Task StopDataStream()
        {
            // IsStreaming is cleared only after this awaited send completes, with 0xC6 passed as
            // both arguments.
            await SendMessageAndRetryOnFail(0xC6, 0xC6);
            IsStreaming = false;
        }

        public void RequestTestList()
        {
            SendMessage(0x52);
        }

        public void RequestTestCount()
        {
            SendMessage(0x58);
        }

        public void RequestSavedTest(int savedTestNumber)
        {
            var payload = new List<byte>();

            //don't use GetBytesForForceInPounds - we're using a different payload type
            byte firstByte = (byte)savedTestNumber;
            byte secondByte = (byte)(savedTestNumber >> 8);

            // The number goes high byte first: 300 (0x012C) gives the payload {0x01, 0x2C}. Bits
            // above the low 16 are dropped.
            payload.Add(secondByte);
            payload.Add(firstByte);

            SendMessage(0x53, payload.ToArray());
        }

        public void RequestTestCountAndSavedTests()
        {
            SendMessage(0x59);
        }

        public async Task RetrieveGlobalSetting()
        {
            // The battery check is suppressed only for the 0x51 exchange. Its reply updates
            // GlobalSettingsPayload and HardwareForceUnits through HandleMessage.
            ShouldSkipBatteryCheck = true;
            await SendMessageAndWaitForReply(0x51);
            ShouldSkipBatteryCheck = false;
        }

        public async Task SendGlobalForceUnits(ForceUnitsEnum forceUnits)
        {
            ShouldSkipBatteryCheck = true;
            // Nothing can be sent until a global setting has been received.
            if (GlobalSettingsPayload == null)
            {
                // The flag is reset on this early return as well, since nothing is sent.
                ShouldSkipBatteryCheck = false;
                return;
            }

            // Indexes 4 and 5 hold the pair that GlobalSettingInterpreter reads as bits 5 and 6.
            // Only those two are rewritten, and the other six keep the hardware's values.
            var globalSettingsBits = InterpreterHelpers.GetAllBitsFromByte(GlobalSettingsPayload[0]);

            var bit5 = globalSettingsBits[4];
            var bit6 = globalSettingsBits[5];

            InterpreterHelpers.ConvertForceUnitsToBits(forceUnits, ref bit5, ref bit6);

            globalSettingsBits[4] = bit5;
            globalSettingsBits[5] = bit6;

            // The stored payload changes in place, so it holds the new units even before the
            // device answers.
            GlobalSettingsPayload[0] = InterpreterHelpers.GetByteFromBits(globalSettingsBits);
            
            // If a 0x51 message arrives afterwards, HandleGlobalSetting replaces
            // GlobalSettingsPayload and HardwareForceUnits with the device's values.
            await SendMessageAndWaitForReply(0x54, GlobalSettingsPayload, 0x51);
            ShouldSkipBatteryCheck = false;
        }

        public async Task StartListeningForStartButtonPress()
        {
            await SendMessageAndWaitForReply(0x78);
        }

        public async Task StopListeningForStartButtonPress()
        {
            // Uses the same 0xC6 stop as the data stream, so it also clears IsStreaming.
            await StopDataStream();
        }

        public async Task ShowClearLabels()
        {
            await SendMessageAndWaitForReply(0x7E);
        }

        public void HideClearLabels()
        {
            SendMessage(0x7F);
        }

        public async Task SendCustomSetting(HHDSettingOption setting)
        {
            // The name (0x70) goes before the setting details (0x72), and each exchange is awaited
            // before the next one starts.
            ShouldSkipBatteryCheck = true;
            byte[] payloadForName = CustomSettingInterpreter.CreatePayloadForName(setting);
            await SendMessageAndWaitForReply(0x70, payloadForName);
            byte[] payloadForSetting = CustomSettingInterpreter.CreatePayloadForSetting(setting);
            await SendMessageAndWaitForReply(0x72, payloadForSetting);
            ShouldSkipBatteryCheck = false;
        }

        public async Task RetrieveCustomSettings()
        {
            ShouldSkipBatteryCheck = true;
            // Settings 1 to 9 are requested in turn, name (0x71) then details (0x73) for each, 18
            // exchanges in all. The replies surface through SettingNameReceived and
            // SettingDetailsReceived.
            for (byte currentSetting = 1; currentSetting <= 9; currentSetting++)
            {
                byte[] currentSettingNumber = { currentSetting };
                await SendMessageAndWaitForReply(0x71, currentSettingNumber);
                await SendMessageAndWaitForReply(0x73, currentSettingNumber);
            }
            ShouldSkipBatteryCheck = false;
        }
        #endregion


        #region DeviceBaseViewModel Overrides

        /// <summary>
        /// Each step below awaits the one before it. busyPopupShown tells the catch block whether
        /// the busy popup still has to be closed.
        /// </summary>
        public override async Task HandleDiscoverOrConnect(StatusNotificationEventArgs e)
        {
            bool busyPopupShown = false;

            try
            {
                await base.HandleDiscoverOrConnect(e);

                // Any zero still in progress from before is abandoned.
                IsZeroing = false;

                if (IsConnected)
                {
                    // HardwareUnlocked is read right after this exchange, so the check depends on
                    // the 0x77 reply having already passed through HandleMessage.
                    await RequestUnlockStatus();

                    if (!HardwareUnlocked)
                    {
                        // A locked device is disconnected, and the user is sent to a support
                        // request with a prefilled message. The finally block still marks the
                        // comparison done.
                        DisconnectDevice();
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                            "HHD Locked",
                            "HHD must be unlocked to work with DynoData. Please contact support.",
                            "OK");

                        ContactSupportViewModelUserRequest vm = new ContactSupportViewModelUserRequest(DeviceManager.Instance.CreateContactSupportApplicationMessage());

                        vm.MySubmissionObject.CustomerMessage = "My HHD is locked. Please contact me with details on how to unlock so I can use with DynoData.";

                        await Application.Current.MainPage.Navigation.PushAsync(ViewFactory.CreatePage(vm));
                        return;
                    }

                    // Make sure the device is on the streaming screen since some of the BT Messages that are sent
                    // will not get a response/handling until the device is on that screen.
                    await TurnOnStreamingScreen();

                    // Open the busy screen so the user does not interact with the app while the settings are being 
                    // compared.
                    Device.BeginInvokeOnMainThread(
                        async () =>
                        {
                            await AppMainPageHelper.Instance.AppMainViewModelReference.Navigation.PushPopupAsync(new BusyPopup("Comparing Settings"));
                        });
                    // Set right after queueing the popup, because the push itself runs later on
                    // the main thread.
                    busyPopupShown = true;

                    // The id returned for this device type, address and name replaces
                    // StoredDeviceId.
                    StoredDeviceId = StoredDeviceRepository.Instance.UpdateStoredDevice(HandHeldDynamometerDeviceManager.DeviceTypeString, 
                        BluetoothDevice.Address, 
                        BluetoothDevice.Name);
                    
                    // On an emulator no global setting is read, so HardwareForceUnits keeps its
                    // earlier value, which is NotSelected on a fresh instance.
                    if (!AppMainPageHelper.RunningOnEmulator)
                    {
                        await RetrieveGlobalSetting();
                    }

                    if (HardwareForceUnits != AppSettingRepository.Instance.ForceUnits)
                    {
                        // Prompt the user to tell them that the Force Units are different
                        EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

                        // The popup offers two choices. Either handler sets the wait handle, which
                        // releases the blocking wait below.
                        var forceUnitsViewModel = new ForceUnitsDifferViewModel(
                            AppSettingRepository.Instance.ForceUnits,
                            HardwareForceUnits);

                        forceUnitsViewModel.DynoDataSelected +=
                            async (sender, args) =>
                            {
                                // DynoData choice: the app's units are written into the hardware's
                                // global setting.
                                await SendGlobalForceUnits(AppSettingRepository.Instance.ForceUnits);
                                waitHandle.Set();
                            };

                        forceUnitsViewModel.HhdSelected +=
                            (sender, args) =>
                            {
                                // HHD choice: the app adopts the hardware units, and every stored
                                // setting is rounded to them and saved again.
                                AppSettingRepository.Instance.UpdateForceUnits(HardwareForceUnits);

                                var settings = HHDSettingOptionRepository.Instance.GetAll();

                                foreach (var currSetting in settings)
                                {
                                    currSetting.RoundForcesForUnits(HardwareForceUnits);
                                    HHDSettingOptionRepository.Instance.Save(currSetting);
                                }

                                waitHandle.Set();
                            };

                        Device.BeginInvokeOnMainThread(
                            async () =>
                            {
                                await AppMainPageHelper.Instance.AppMainViewModelReference.Navigation.PushPopupAsync(ViewFactory.CreatePopupPage(forceUnitsViewModel));
                            });

                        // Block until the force unit popup is dismissed.
                        await System.Threading.Tasks.Task.Run(() => waitHandle.WaitOne());
                    }

                    // PopulateSettings must finish before AreAppAndHardwareEqual is read; the busy
                    // popup closes only after it completes.
                    var synchronizerViewModel = new SettingSynchronizerViewModel();
                    await synchronizerViewModel.PopulateSettings();

                    Device.BeginInvokeOnMainThread(
                        async () =>
                        {
                            await AppMainPageHelper.Instance.AppMainViewModelReference.Navigation.PopPopupAsync();
                        });
                    busyPopupShown = false;

                    // The prompt is queued on the main thread and not awaited, so this method
                    // returns and marks the comparison done before the user answers. Choosing
                    // Ignore leaves both sides unchanged.
                    if (!synchronizerViewModel.AreAppAndHardwareEqual)
                    {
                        Device.BeginInvokeOnMainThread(
                        async () => 
                        {
                            if (await Application.Current.MainPage.DisplayAlert("Settings Differ",
                            "Settings differ between the app and the hardware",
                            "Sync",
                            "Ignore"))
                            {
                                await AppMainPageHelper.Instance.AppMainViewModelReference.Navigation.PushPopupAsync(ViewFactory.CreatePopupPage(synchronizerViewModel));
                            }
                        });
                    }
                }
            }
            catch (Exception createOrUpdateException)
            {
                if (busyPopupShown)
                {
                    // A failure during the comparison closes the "Comparing Settings" busy popup
                    // too, so it does not stay over the app.
                    Device.BeginInvokeOnMainThread(
                        async () =>
                        {
                            await AppMainPageHelper.Instance.AppMainViewModelReference.Navigation.PopPopupAsync();
                        });
                }

                // Handled exceptions end the connect without rethrowing; any other exception is
                // rethrown after the popup close has been queued.
                if (!ApplicationHelpersLocal.HandleException(createOrUpdateException))
                {
                    throw;
                }
            }
            finally
            {
                // Runs on every path, including the locked return and handled failures, so
                // ConnectedAndCompared then follows IsConnected alone.
                SettingComparisonCompleted = true;
            }
        }

        protected override void HandleConnecting()
        {
            // Do Nothing
        }

        protected override void HandleConnectionFailed()
        {
            // Do nothing
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sends 0x74 with the battery check suppressed for the duration of the exchange.
        /// </summary>
        private async Task TurnOnStreamingScreen()
        {
            ShouldSkipBatteryCheck = true;
            await SendMessageAndWaitForReply(0x74);
            ShouldSkipBatteryCheck = false;
        }

        /// <summary>
        /// Sends 0x77. The first byte of the reply sets HardwareUnlocked through
        /// HandleUnlockMessage.
        /// </summary>
        private async Task RequestUnlockStatus()
        {
            ShouldSkipBatteryCheck = true;

            await SendMessageAndWaitForReply(0x77);
            
            ShouldSkipBatteryCheck = false;
        }

        private void ZeroDevice()
        {
            // Does nothing while disconnected or while a zero is already running.
            if (!IsConnected)
            {
                return;
            }

            if (IsZeroing)
            {
                return;
            }

            // DeviceZeroed is cleared first, so no earlier zero still shows as done while the
            // request is pending.
            DeviceZeroed = false;
            IsZeroing = true;
            
            RequestDeviceZero();
        }

        private void RequestDeviceZero()
        {
            // The timer starts before the send, so a lost 0x7A reply still ends zeroing with a
            // failure alert.
            StartZeroFailTimer();
            SendMessage(0x7A);

            ApplicationHelpers.NotifyUser("Zero requested.",
                false,
                false);
        }

        private void HandleForceReceived(byte[] payload)
        {
            // For example, the bytes '1', '2', '.', '5', 0x0D give "12.5", parsed with the
            // invariant culture so that '.' is the decimal separator.
            var forceString = TranslatePayload(payload);
            double force = Convert.ToDouble(forceString, CultureInfo.InvariantCulture);

            HandleForceReceived(force);
        }

        private void HandleForceReceived(double force)
        {
            ForceReceived?.Invoke(this, force);
        }

        private string TranslatePayload(byte[] payload)
        {
            var myString = string.Empty;

            // Reads up to the first 0x0D byte and turns each byte before it into one character by
            // its code value; bytes after the 0x0D are ignored.
            for (int i = 0; payload[i] != 0x0D; i++)
            {
                var convertedChar = char.ConvertFromUtf32(payload[i]);
                myString += convertedChar;
            }

            return myString;
        }

        private void StartZeroFailTimer()
        {
            // 100 ms per tick; with 50 ticks the zero is failed after about 5 seconds.
            int intervalInMilliseconds = 100;
            int ticksToWait = 50; // 5 seconds
            // Captured by the timer callback, so each zero request counts its own ticks. The
            // failure fires on the tick where the count has reached 50.
            int currentTick = 1;

            Device.StartTimer(TimeSpan.FromMilliseconds(intervalInMilliseconds),
                () =>
                {
                    // Returning false stops the timer. That happens once the 0x7A reply has
                    // cleared IsZeroing, or right after the failure alert.
                    if (!IsZeroing)
                    {
                        return false;
                    }

                    if (currentTick >= ticksToWait)
                    {
                        IsZeroing = false;
                        // The alert task is not awaited, and the timer stops at once.
                        Application.Current.MainPage.DisplayAlert("Zero Failed", "Failed to zero. Please try again.", "OK");
                        return false;
                    }

                    currentTick++;
                    return true;
                });
        }

        /// <summary>
        /// DeviceBarBackgroundColor is computed from IsConnected, so its change is raised whenever
        /// IsConnected changes.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(IsConnected))
            {
                OnPropertyChanged(nameof(DeviceBarBackgroundColor));
            }
        }

        #endregion
    }
}
