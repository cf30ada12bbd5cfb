/*
 * Drives the app's device bar and device list through its pages against the shared App fixture and
 * its bonded dynamometer. The tests choose, scan for, connect, zero and disconnect devices, and
 * switch devices off mid-connection. Checks rest on the toast lines in Phone.Log, the labels shown
 * and the manager's state. The fixture's dynamometer is put back in range in finally blocks, and
 * the app's units reset, before the tests reconnect it for the ones after.
 */
using System.Globalization;
using System.Linq;
using Android.StandIn;
using ElroRia;
using HHDApp.Database.Repositories;
using HHDApp.Devices;
using HHDApp.Pages.DeviceListPage;
using HHDApp.Pages.ForceUnitsDifferPopup;
using HHDApp.Pages.MainPage;
using HHDApp.Pages.RunTrialPage;
using HHDApp.SelectionHelpers;
using HhdSimulator;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace HHDApp.Tests
{
    /// <summary>
    /// The device bar and the device list: choosing, connecting, disconnecting and zeroing the
    /// dynamometer.
    /// </summary>
    [Collection("App")]
    public class DeviceTests
    {
        /// <summary>
        /// The fixture is handed in by xUnit for the "App" collection and holds the one started app
        /// and its bonded dynamometer.
        /// </summary>
        private readonly AppFixture app;

        public DeviceTests(AppFixture app) => this.app = app;

        /// <summary>
        /// Read from DeviceManager.Instance each time.
        /// </summary>
        private static HandHeldDynamometerDeviceManager Manager => DeviceManager.Instance.HandHeldDynamometerManager;

        [Fact]
        public void ChosenDynamometerConnectsZeroesAndIsStored()
        {
            Ui.Connect(app.Dynamometer);
            Ui.Tap("Zero");
            Ui.WaitForLog("[toast] Zero calculated.");
            // Among all toast lines starting with "Zero", exactly these two must appear, in this
            // order.
            Assert.Equal(new[] { "[toast] Zero requested.", "[toast] Zero calculated." }, Phone.Log.Where(line => line.StartsWith("[toast] Zero")));
            Ui.Tap("Disconnect");
            Ui.WaitForLog("[toast] Device Disconnected");
            Assert.Contains(Ui.Visible(), e => e is Label label && label.Text == "Not connected");

            // Battery level 7 is expected in the bar as "70%  ", with two trailing spaces.
            var unbonded = new Dynamometer("HHD-01165A-0100") { BatteryLevel = 7 };
            var headphones = new Dynamometer("Headphones");
            unbonded.PutInRange(bonded: false);
            headphones.PutInRange(bonded: false);
            try
            {
                Ui.Menu("Select Device");
                Ui.Wait<DeviceListPage>();
                Assert.Contains(Ui.Items<MobileBluetoothDevice>(), d => d.Address == app.Dynamometer.Address);
                // Before the scan only the bonded device is listed. The unbonded one appears only
                // after Scan, and the headphones never do.
                Assert.DoesNotContain(Ui.Items<MobileBluetoothDevice>(), d => d.Address == unbonded.Address);
                Ui.Tap("Scan");
                Ui.WaitFor(() => Manager.Devices.Any(d => d.Address == unbonded.Address), "the unbonded dynamometer found");
                Assert.DoesNotContain(Ui.Items<MobileBluetoothDevice>(), d => d.Address == headphones.Address);

                Ui.Choose<MobileBluetoothDevice>(d => d.Address == unbonded.Address);
                Ui.Wait<MainPage>();
                WaitUntilConnectedAndCompared();
                // The success toast must appear exactly once, with no timeout toast, for this
                // connection.
                Assert.Single(Phone.Log, line => line == "[toast] Successfully connected to device " + unbonded.Name);
                Assert.DoesNotContain(Phone.Log, line => line.StartsWith("[toast] Timed out"));
                var bar = Ui.Visible().OfType<Label>().Select(label => label.Text).ToList();
                Assert.Contains(unbonded.Name, bar);
                Assert.Contains("Connected", bar);
                Assert.Contains("70%  ", bar);
                // The device just chosen must now be stored as the most recent of this device
                // type.
                Assert.Equal(unbonded.Address, StoredDeviceRepository.Instance.RetrieveMostRecentDevice(HandHeldDynamometerDeviceManager.DeviceTypeString).DeviceAddress);
            }
            finally
            {
                // Both extra devices are switched off so they don't stay in range for later tests.
                unbonded.SwitchOff();
                headphones.SwitchOff();
            }
            // The unbonded device was the current one, so its link must drop before the fixture's
            // dynamometer is connected again.
            Ui.WaitFor(() => !Manager.CurrentSelectedDevice.IsConnected, "the link dropped");
            Ui.Connect(app.Dynamometer);
            Assert.DoesNotContain(Phone.Log, line => line.StartsWith("[toast] Timed out"));
            Ui.NoErrors();
        }

        [Fact]
        public void SwitchedOffDynamometerFailsToConnect()
        {
            Ui.Connect(app.Dynamometer);
            app.Dynamometer.SwitchOff();
            try
            {
                Ui.WaitForLog("[toast] Device Disconnected");
                Ui.Menu("Select Device");
                Ui.Wait<DeviceListPage>();
                Ui.Choose<MobileBluetoothDevice>(d => d.Address == app.Dynamometer.Address);
                Ui.WaitForLog("[toast] Failed to establish connection");
                // The connect to a switched-off device must give the failure toast and leave the
                // device unconnected.
                Assert.False(Manager.CurrentSelectedDevice.IsConnected);
            }
            finally
            {
                app.Dynamometer.PutInRange();
            }
            // After the dynamometer is back in range, Connect must work. Single then checks that
            // only the one earlier failure toast appeared.
            Ui.Tap("Connect");
            WaitUntilConnectedAndCompared();
            Assert.Single(Phone.Log, line => line.StartsWith("[toast] Failed to establish connection"));
            Ui.NoErrors();
        }

        [Fact]
        public void DynamometerSwitchedOffWhileTheUnitsAreSettledLeavesNoBusyPopup()
        {
            Ui.Connect(app.Dynamometer);
            Ui.Tap("Disconnect");
            Ui.WaitFor(() => !Manager.CurrentSelectedDevice.IsConnected, "the HHD disconnected");
            // The app is set to newtons so that connecting brings up the units-differ popup for a
            // choice.
            SetAppUnits(ForceUnitsEnum.Newtons);
            try
            {
                Ui.Tap("Connect");
                var choice = (ForceUnitsDifferViewModel)Ui.Wait<ForceUnitsDifferPopup>().BindingContext;
                // The dynamometer is switched off while the choice is still open; the choice is
                // made only after the link has dropped.
                app.Dynamometer.SwitchOff();
                Ui.WaitFor(() => !Manager.CurrentSelectedDevice.IsConnected, "the link dropped");

                Ui.Tap(choice.SelectDynoDataString);

                // After choosing the dynamometer's data over a dropped link, no popup may stay
                // open.
                Ui.WaitFor(() => Screen.Popups.Count == 0, "the busy popup closed");
            }
            finally
            {
                app.Dynamometer.PutInRange();
                // The finally resets the app to pounds.
                SetAppUnits(ForceUnitsEnum.Pounds);
            }
            Ui.Connect(app.Dynamometer);
        }

        [Fact]
        public void ForceReadingsAreTakenAlikeWhereTheDecimalSeparatorIsAComma()
        {
            // DefaultThreadCurrentCulture applies to threads that have not set their own culture;
            // it is restored in finally.
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            using var connected = Ui.ConnectedFor(app.Dynamometer);
            // The Default setting is changed to AutoClear 0 and TestDuration 1, a one-second test.
            using (Ui.WithSetting("Default", s => { s.AutoClear = 0; s.TestDuration = 1; }))
            {
                CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
                try
                {
                    Ui.Tap("Begin Quick Test");
                    var trial = (RunTrialViewModel)Ui.Wait<RunTrialPage>().BindingContext;
                    Ui.NewMuscleGroupAndSetting(Ui.Unique("Comma "), "Default");
                    // The force is applied before Start, so every reading of the test should be
                    // 12.5.
                    app.Dynamometer.ApplyForce(12.5);
                    Ui.Tap("Start");
                    Ui.WaitFor(() => trial.ClearAndDeleteEnabled, "the quick test to end");
                }
                finally
                {
                    CultureInfo.DefaultThreadCurrentCulture = culture;
                }
                // A one-second test at 12.5 must give exactly 40 readings, each 12.5, just as they
                // would be with a period as decimal separator.
                Assert.Equal(Enumerable.Repeat(12.5, 40), Ui.GraphForces());
            }
            Ui.NoErrors();
        }

        /// <summary>
        /// The units are stored as their database string, and global variables are updated on the
        /// phone thread.
        /// </summary>
        private static void SetAppUnits(ForceUnitsEnum units) => Phone.Run(() =>
        {
            var setting = AppSettingRepository.Instance.RetrieveSetting();
            setting.ForceUnits = units.GetDatabaseStringForForceUnits();
            AppSettingRepository.Instance.SaveAndUpdateGlobalVariables(setting);
        });

        /// <summary>Connected, the settings compared and the busy popup closed.</summary>
        private static void WaitUntilConnectedAndCompared() => Ui.WaitFor(() =>
            ((HandHeldDynamometerViewModel)Manager.CurrentSelectedDevice).ConnectedAndCompared && PopupNavigation.Instance.PopupStack.Count == 0,
            "connected, the settings compared");
    }
}
