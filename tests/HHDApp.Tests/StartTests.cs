/*
 * Checks what the app is like at a start: the main page shows its four tiles, the database has
 * every table and the seeded settings, and a stored dynamometer is preselected at the next launch
 * but not connected.
 */
using System.Linq;
using Android.StandIn;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.Devices;
using HHDApp.Droid;
using HHDApp.Pages.MainPage;
using LorsaLio.Data;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace HHDApp.Tests
{
    [Collection("App")]
    public class StartTests
    {
        private readonly AppFixture app;

        public StartTests(AppFixture app) => this.app = app;

        [Fact]
        public void AppStartsOnTheMainPageWithASeededDatabase()
        {
            Ui.Home();
            Assert.IsType<MainPage>(Screen.CurrentPage);
            foreach (var tile in new[] { "Add Subject", "Begin Quick Test", "Manage Subjects", "Manage Quick Tests" })
                Assert.Contains(Ui.Visible(), e => e is Label label && label.Text == tile);

            // The database is read directly through DataHelpers.Connection, not through the
            // repositories.
            var connection = DataHelpers.Connection;
            foreach (var table in new[] { "DatabaseVersion", "AppSetting", "Subject", "HHDResult", "HHDTimeForcePoint", "HHDMuscleGroupOption",
                "HHDMuscleGroupUsed", "HHDSettingOption", "HHDSettingUsed", "StoredDevice", "LastAppState", "PasswordSetting" })
                Assert.True(DataHelpers.TableExists(connection, table), table);
            // In Id order, Default comes first with no SettingNumber, followed by custom settings
            // 1 to 9.
            var settings = connection.Table<HHDSettingOption>().OrderBy(s => s.Id).ToList();
            Assert.Equal(new[] { "Default" }.Concat(Enumerable.Range(1, 9).Select(n => "Custom Settings " + n)), settings.Select(s => s.Name));
            Assert.Null(settings[0].SettingNumber);
            Assert.Equal(Enumerable.Range(1, 9), settings.Skip(1).Select(s => s.SettingNumber.Value));
            Assert.Equal(5, connection.Table<DatabaseVersion>().Single().Version);
            // The flag is stored as an int, and BoolForInt turns it into a bool.
            Assert.False(connection.Table<PasswordSetting>().Single().PasswordProtectionEnabled.BoolForInt());
        }

        [Fact]
        public void StoredDynamometerIsPreselectedAtTheNextStart()
        {
            Phone.Run(() => StoredDeviceRepository.Instance.UpdateStoredDevice(
                HandHeldDynamometerDeviceManager.DeviceTypeString, app.Dynamometer.Address, app.Dynamometer.Name));

            // A fresh launch picks up the device stored just above.
            Phone.Launch<MainActivity>();
            Ui.Wait<MainPage>();

            // Waits because the selection can happen after the main page shows. The
            // null-conditional lets the condition stay false while nothing is selected yet.
            Ui.WaitFor(() => DeviceManager.Instance.HandHeldDynamometerManager.CurrentSelectedDevice?.BluetoothDevice.Address == app.Dynamometer.Address,
                "the stored dynamometer selected");
            // Preselecting does not connect.
            Assert.False(DeviceManager.Instance.HandHeldDynamometerManager.CurrentSelectedDevice.IsConnected);
        }
    }
}
