/*
 * Drives the settings screens through the Ui helpers the way a user would. It then checks the
 * result in the repositories, read through Phone.Run, and for sync and units also in the fixture's
 * dynamometer. Each test reaches its screen from the main page through Open or one of the helpers
 * built on it, and most tests end with Ui.NoErrors. Tests that change shared rows put the seeded
 * state back before they finish: the metronome test stores the seeded setting 9 again, the sync
 * test stores and sends the seeded list, and the units tests switch back to Pounds-Force. All
 * classes in the "App" collection share one AppFixture and do not run in parallel, so anything a
 * test leaves changed is what the next test starts from.
 */
using System.Collections.Generic;
using System.Linq;
using Android.StandIn;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.Devices;
using HHDApp.Devices.SettingInterpreters;
using HHDApp.Pages.AppSettingsPage;
using HHDApp.Pages.ContactSupport;
using HHDApp.Pages.ForceUnitsDifferPopup;
using HHDApp.Pages.MainPage;
using HHDApp.Pages.ManageMuscleGroupsPage;
using HHDApp.Pages.ManageSettingsPage;
using HHDApp.Pages.MuscleGroupPage;
using HHDApp.Pages.SettingPage;
using HHDApp.SelectionHelpers;
using HHDApp.SettingSynchronizer;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace HHDApp.Tests
{
    /// <summary>
    /// The jobs of muscle groups, settings, settings sync and app settings, as a user runs them.
    /// </summary>
    [Collection("App")]
    public class SettingsJobTests
    {
        /// <summary>
        /// Shared fixture, used here only for its Dynamometer.
        /// </summary>
        private readonly AppFixture app;

        public SettingsJobTests(AppFixture app) => this.app = app;

        /// <summary>From the main page, a menu item (not taken for a second press of the menu button).</summary>
        private static void Open(string menuItem)
        {
            // Going home first means the menu opens from a known page, whatever page the previous
            // test left on top.
            Ui.Home();
            Ui.Menu(menuItem);
        }

        /// <summary>
        /// Returns null when no stored group has the name, and the deletion asserts rely on that;
        /// if names repeat, the first match is returned.
        /// </summary>
        private static HHDMuscleGroupOption MuscleGroup(string name) =>
            Phone.Run(() => HHDMuscleGroupOptionRepository.Instance.GetAll().FirstOrDefault(m => m.Name == name));

        [Fact]
        public void MuscleGroupsAreAddedEditedReorderedAndDeleted()
        {
            Open("Manage Muscle Groups");
            Ui.Wait<ManageMuscleGroupsPage>();
            // Both names end in " 9" so the final check can spot any leftover group made by this
            // test.
            foreach (var name in new[] { "Knee extension 9", "Hip flexion 9" })
            {
                Ui.Tap("Add Muscle Group");
                Ui.Wait<MuscleGroupPage>();
                Ui.Type("Name", name);
                Ui.Tap("Save");
                Ui.Wait<ManageMuscleGroupsPage>();
            }
            // The group added first gets the smaller DisplayOrder.
            Assert.True(MuscleGroup("Knee extension 9").DisplayOrder < MuscleGroup("Hip flexion 9").DisplayOrder);

            // Dragging Hip flexion onto Knee extension swaps the two, and the stored DisplayOrder
            // has to follow the drag.
            Ui.Drag<MuscleGroupItemViewModel>(m => m.Name == "Hip flexion 9", m => m.Name == "Knee extension 9");
            Assert.True(MuscleGroup("Hip flexion 9").DisplayOrder < MuscleGroup("Knee extension 9").DisplayOrder);
            // List items without a MuscleGroup are dropped first, so only rows backed by a stored
            // group are compared, in order, with GetAllInDisplayOrder.
            Assert.Equal(Ui.Items<MuscleGroupItemViewModel>().Where(m => m.MuscleGroup != null).Select(m => m.Name),
                Phone.Run(() => HHDMuscleGroupOptionRepository.Instance.GetAllInDisplayOrder().Select(m => m.Name).ToList()));

            Ui.Choose<MuscleGroupItemViewModel>(m => m.Name == "Knee extension 9");
            Ui.Wait<MuscleGroupPage>();
            // Renaming through the edit page has to update the same row, so the old name is gone
            // and the new one is present.
            Ui.Type("Name", "Knee flexion 9");
            Ui.Tap("Save");
            Ui.Wait<ManageMuscleGroupsPage>();
            Assert.NotNull(MuscleGroup("Knee flexion 9"));
            Assert.Null(MuscleGroup("Knee extension 9"));

            foreach (var name in new[] { "Knee flexion 9", "Hip flexion 9" })
            {
                Ui.Choose<MuscleGroupItemViewModel>(m => m.Name == name);
                Ui.Wait<MuscleGroupPage>();
                // The answer is queued before the tap that raises the delete confirmation, so the
                // confirmation is answered Yes.
                Screen.Answer("Yes");
                Ui.Tap("Delete");
                Ui.Wait<ManageMuscleGroupsPage>();
                Assert.Null(MuscleGroup(name));
            }
            // No group made by this test is still listed.
            Assert.DoesNotContain(Ui.Items<MuscleGroupItemViewModel>(), m => m.Name.EndsWith(" 9"));
            Ui.NoErrors();
        }

        [Fact]
        public void MuscleGroupWithoutANameIsNotSaved()
        {
            Open("Manage Muscle Groups");
            Ui.Wait<ManageMuscleGroupsPage>();
            // Count taken before the attempt, so the save can be shown to have stored nothing.
            int count = Phone.Run(() => HHDMuscleGroupOptionRepository.Instance.GetAll().Count());
            Ui.Tap("Add Muscle Group");
            Ui.Wait<MuscleGroupPage>();

            // Save is pressed with the name left empty.
            Ui.Tap("Save");

            Ui.WaitForLog("[toast] Enter muscle group information and try again");
            Assert.IsType<MuscleGroupPage>(Ui.Top());
            Assert.Equal(count, Phone.Run(() => HHDMuscleGroupOptionRepository.Instance.GetAll().Count()));
            Ui.NoErrors();
        }

        [Fact]
        public void MuscleGroupOrSettingTheDatabaseRefusesToSaveStaysOpenWithItsEdits()
        {
            Open("Manage Muscle Groups");
            Ui.Wait<ManageMuscleGroupsPage>();
            Ui.Tap("Add Muscle Group");
            var page = Ui.Wait<MuscleGroupPage>();
            Ui.Type("Name", "Refused muscle group");
            // The lock is held only inside the using block, so it is released even if a wait
            // inside it fails. A save while the lock is held opens ContactSupportPage on top of
            // the edit page.
            using (Ui.DatabaseWritesLocked())
            {
                Ui.Tap("Save");
                Ui.Wait<ContactSupportPage>();
            }
            // The refused page stays directly under ContactSupportPage and its view model keeps
            // the typed name, while the repository has no such group.
            Assert.Same(page, Ui.PageUnderTop());
            Assert.Equal("Refused muscle group", Phone.Run(() => ((MuscleGroupViewModel)page.BindingContext).Name));
            Assert.Null(MuscleGroup("Refused muscle group"));

            // The same refusal for a setting, using Custom Settings 2.
            OpenSetting(2);
            var settingPage = Ui.Top();
            Ui.Type("Name", "Refused setting");
            using (Ui.DatabaseWritesLocked())
            {
                Ui.Tap("Save");
                Ui.Wait<ContactSupportPage>();
            }
            Assert.Same(settingPage, Ui.PageUnderTop());
            Assert.Equal("Refused setting", Phone.Run(() => ((SettingViewModel)settingPage.BindingContext).Name));
            // The stored name of setting 2 is still the seeded one.
            Assert.Equal("Custom Settings 2", Settings().Single(s => s.SettingNumber == 2).Name);
            Ui.Home();
        }

        /// <summary>
        /// Ordered by Id, so lists taken at different times compare element by element; the seeded
        /// Default row comes first.
        /// </summary>
        private static List<HHDSettingOption> Settings() =>
            Phone.Run(() => HHDSettingOptionRepository.Instance.GetAll().OrderBy(s => s.Id).ToList());

        /// <summary>
        /// Saves the given rows in one SaveBunch call; the tests use it to put seeded rows back.
        /// </summary>
        private static void Store(IEnumerable<HHDSettingOption> settings) =>
            Phone.Run(() => HHDSettingOptionRepository.Instance.SaveBunch(settings.ToList()));

        /// <summary>
        /// Passing null picks the Default row, whose SettingNumber is null.
        /// </summary>
        private static void OpenSetting(int? number)
        {
            Open("Manage Settings");
            Ui.Wait<ManageSettingsPage>();
            Ui.Choose<HHDSettingOption>(s => s.SettingNumber == number);
            Ui.Wait<SettingPage>();
        }

        /// <summary>App Settings from the menu: units, the two switches, Save (confirmed: "Yes" to changing the HHD's units too).</summary>
        private static void ChangeAppSettings(string units, bool hardwareSpecific, bool legacyDownload, bool confirmed = false)
        {
            Open("App Settings");
            Ui.Wait<AppSettingsPage>();
            Ui.Pick("Force units", units);
            Ui.Switch("Hardware specific settings", hardwareSpecific);
            Ui.Switch("Legacy download", legacyDownload);
            // Queued before Save so the units-change alert is answered Yes; without it the answer
            // is left to whatever Screen.Answer gives by default.
            if (confirmed)
                Screen.Answer("Yes");
            Ui.Tap("Save");
            // Callers rely on Save returning to the main page.
            Ui.Wait<MainPage>();
        }

        [Fact]
        public void SettingsAreListedChangedSavedAndRestoredToDefaults()
        {
            // Snapshot for the restore-defaults comparison at the end.
            var seeded = Settings();
            // Hardware-specific settings are switched on for this edit and off again at the end of
            // the test.
            ChangeAppSettings("Pounds-Force", true, false);
            Open("Manage Settings");
            Ui.Wait<ManageSettingsPage>();
            // Default first, then Custom Settings 1 to 9.
            Assert.Equal(new[] { "Default" }.Concat(Enumerable.Range(1, 9).Select(n => "Custom Settings " + n)),
                Ui.Items<HHDSettingOption>().Select(s => s.Name));

            Ui.Choose<HHDSettingOption>(s => s.SettingNumber == 5);
            Ui.Wait<SettingPage>();
            Ui.Type("Name", "Grip strength");
            Ui.Type("Abbreviation", "GRIP");
            // One "+" tap moves the start force from the seeded 5 lb to 6 lb, which is what the
            // stored StartForcePounds is checked against below.
            Ui.Tap("+");
            Ui.Pick("Start type", "Time Delay");
            Ui.Type("Starting delay", "2");
            Ui.Type("Test duration", "6");
            Ui.Pick("Display 1", "Real Time");
            Ui.Tap("Save");
            Ui.Wait<ManageSettingsPage>();

            var saved = Settings().Single(s => s.SettingNumber == 5);
            // The picker labels "Time Delay" and "Real Time" are stored without the space.
            Assert.Equal(("Grip strength", "GRIP", "TimeDelay", 2.0, 6.0, "RealTime"),
                (saved.Name, saved.Abbreviation, saved.StartType, saved.StartTimeDelaySeconds.Value, saved.TestDuration.Value, saved.DisplayOne));
            // Compared to 6 decimal places because StartForcePounds is a double.
            Assert.Equal(6, saved.StartForcePounds.Value, 6);

            Ui.Choose<HHDSettingOption>(s => s.SettingNumber == 5);
            Ui.Wait<SettingPage>();
            // "Yes" is queued for the Restore Defaults confirmation.
            Screen.Answer("Yes");
            Ui.Tap("Restore Defaults");
            // Name and abbreviation are typed back to their seeded values so that the whole row
            // can be compared with the snapshot.
            Ui.Type("Name", "Custom Settings 5");
            Ui.Type("Abbreviation", "Custm5");
            Ui.Tap("Save");
            Ui.Wait<ManageSettingsPage>();

            var restored = Settings().Single(s => s.SettingNumber == 5);
            var seededFive = seeded.Single(s => s.SettingNumber == 5);
            Assert.Equal(seededFive, restored);
            // DisplayOne and StartForcePounds are also checked explicitly, by value.
            Assert.Equal((seededFive.DisplayOne, seededFive.StartForcePounds), (restored.DisplayOne, restored.StartForcePounds));
            // Turns hardware-specific settings off again for later tests.
            ChangeAppSettings("Pounds-Force", false, false);
            Ui.NoErrors();
        }

        [Fact]
        public void NameOrAbbreviationTooWideForTheHhdDisplayIsRefused()
        {
            OpenSetting(2);

            Ui.Type("Name", "Maximum Wrist Momentum");
            // Each over-wide value raises its own toast.
            Ui.WaitForLog("[toast] String too wide for Name");
            Ui.Type("Abbreviation", "MAXQUADW");
            Ui.WaitForLog("[toast] String too wide for Abbreviation");

            var setting = (SettingViewModel)Ui.Top().BindingContext;
            // The refused text is not kept: the view model still holds the seeded name and
            // abbreviation.
            Assert.Equal(("Custom Settings 2", "Custm2"), (setting.Name, setting.Abbreviation));
            Ui.Tap("Save");
            Ui.Wait<ManageSettingsPage>();
            // Saving after the refusals stores the seeded name unchanged.
            Assert.Equal("Custom Settings 2", Settings().Single(s => s.SettingNumber == 2).Name);
            Ui.NoErrors();
        }

        [Fact]
        public void MetronomeCadenceSetWithTheSlidersPlusRoundsToTheNextFive()
        {
            // Kept so that setting 9 can be stored back at the end of the test.
            var seeded = Settings().Single(s => s.SettingNumber == 9);
            OpenSetting(9);
            Ui.Pick("Start type", "Time Delay");
            // Stopping force is switched off and the metronome on, so that "+" changes the
            // cadence.
            Ui.Switch("Stopping force", false);
            Ui.Switch("Metronome", true);

            // Three taps end at 65 bpm. The label also shows the beat length, 60 / 65 ≈ 0.92 s.
            for (int tap = 0; tap < 3; tap++)
                Ui.Tap("+");

            var shown = Phone.Run(() => Ui.Visible().OfType<Xamarin.Forms.Label>().Select(l => l.Text).ToList());
            Assert.Contains("Cadence (65 bpm (0.92s / beat))", shown);
            Assert.Contains("65", shown);
            Ui.Tap("Save");
            Ui.Wait<ManageSettingsPage>();
            var saved = Settings().Single(s => s.SettingNumber == 9);
            // UsesMetronome is stored as the int 1, not a bool.
            Assert.Equal((1, 65.0), (saved.UsesMetronome, saved.MetronomeCadenceBpm.Value));
            // Puts the seeded setting 9 back.
            Store(new[] { seeded });
            Ui.NoErrors();
        }

        /// <summary>Manage Settings, "Synchronize with HHD": the comparison's differing rows; then the button pressed and confirmed.</summary>
        private static List<(int, string, string, string)> Synchronize(string button)
        {
            Open("Manage Settings");
            Ui.Wait<ManageSettingsPage>();
            Ui.Tap("Synchronize with HHD");
            var comparison = (SettingSynchronizerViewModel)Ui.Wait<SettingSynchronizerPopup>().BindingContext;
            // Flattens every setting's comparison rows and keeps only those where app and HHD
            // differ, as (setting number, row label, app value, HHD value). The rows are read
            // before any button is pressed.
            var differences = comparison.SettingComparers.SelectMany(c => c.CompareItems.Where(i => !i.AreAppAndHardwareEqual)
                .Select(i => (c.SettingNumber, i.RowLabel, i.AppValue, i.HardwareValue))).ToList();
            // Every button except Cancel asks for confirmation, so "Yes" is queued for it.
            if (button != "Cancel")
                Screen.Answer("Yes");
            Ui.Tap(button);
            // The helper returns only once no popup is open.
            Ui.WaitFor(() => Screen.Popups.Count == 0, "the comparison closed");
            return differences;
        }

        [Fact]
        public void SettingsAreSynchronizedWithTheHhd()
        {
            Ui.Connect(app.Dynamometer);
            var seeded = Settings();
            // Setting 3 is renamed in the app only, so it differs from the HHD in exactly one row.
            Store(new[] { Renamed(3, "Grip strength") });

            // The only difference is setting 3's Name. "Use HHD Settings" copies the HHD's values
            // into the app, so the stored settings match the snapshot again.
            Assert.Equal(new[] { (3, "Name", "Grip strength", "Custom Settings 3") }, Synchronize("Use HHD Settings"));
            Assert.Equal(seeded, Settings());

            Store(new[] { Renamed(3, "Grip strength") });
            // This time the app's rename is sent to the HHD.
            Synchronize("Send to HHD");
            // The Default row has no SettingNumber and is skipped. Every numbered setting on the
            // dynamometer must carry the app's name, abbreviation and the payload
            // CreatePayloadForSetting builds.
            foreach (var setting in Settings().Where(s => s.SettingNumber.HasValue))
            {
                var (name, abbreviation, details) = app.Dynamometer.GetCustomSetting(setting.SettingNumber.Value);
                Assert.Equal((setting.Name, setting.Abbreviation), (name, abbreviation));
                Assert.Equal(Phone.Run(() => CustomSettingInterpreter.CreatePayloadForSetting(setting)), details);
            }

            // Storing and sending the snapshot returns both sides to the seeded state, so a final
            // comparison finds no differences.
            Store(seeded);
            Synchronize("Send to HHD");
            Assert.Equal("Custom Settings 3", app.Dynamometer.GetCustomSetting(3).Name);
            Assert.Empty(Synchronize("Cancel"));
            Ui.NoErrors();
        }

        [Fact]
        public void SynchronizingWithTheHhdSwitchedOffLeavesNoBusyPopup()
        {
            Ui.Connect(app.Dynamometer);
            Open("Manage Settings");
            Ui.Wait<ManageSettingsPage>();
            // The device goes out of reach while the app still thinks it is connected.
            app.Dynamometer.SwitchOff();
            try
            {
                // Waits for the app to notice the lost link before synchronizing.
                Ui.WaitFor(() => !DeviceManager.Instance.HandHeldDynamometer.IsConnected, "the link dropped");

                Ui.Tap("Synchronize with HHD");

                // The sync attempt opens a busy popup, and the test passes only if that popup
                // closes again.
                Ui.WaitForLog("[popup] HHDApp.Pages.BusyPopup");
                Ui.WaitFor(() => Screen.Popups.Count == 0, "the busy popup closed");
            }
            finally
            {
                // In finally, so the dynamometer is back in range for later tests even when a wait
                // above fails.
                app.Dynamometer.PutInRange();
            }
            Ui.Connect(app.Dynamometer);
        }

        private static HHDSettingOption Renamed(int number, string name)
        {
            // Returns the stored row with only its name changed; nothing is saved until the caller
            // stores it.
            var setting = Settings().Single(s => s.SettingNumber == number);
            setting.Name = name;
            return setting;
        }

        /// <summary>
        /// Reads the stored units string and converts it to ForceUnitsEnum.
        /// </summary>
        private static ForceUnitsEnum AppUnits() =>
            Phone.Run(() => ForceUnitsEnumHelper.GetForceUnitsForDatabaseString(AppSettingRepository.Instance.RetrieveSetting().ForceUnits));

        /// <summary>5 lb, the seeded start force, rounded to whole newtons and back.</summary>
        private const double FivePoundsInWholeNewtons = 22 / ForceUnitsUtility.LbsToNewtons;

        [Fact]
        public void AppSettingsAreStoredAndTheUnitsAlsoChangeOnTheHhd()
        {
            Ui.Connect(app.Dynamometer);
            var seeded = Settings();

            // The confirmed Save also sends the new units to the HHD.
            ChangeAppSettings("Newtons", true, true, confirmed: true);

            Ui.WaitForLog("[alert] Verify Force Units Change");
            var stored = Phone.Run(() => AppSettingRepository.Instance.RetrieveSetting());
            // Both switches are stored as the int 1.
            Assert.Equal((ForceUnitsEnum.Newtons, 1, 1), (AppUnits(), stored.EnableHardwareSpecificSettings, stored.UseLegacyDownload));
            Assert.Equal("Newtons", app.Dynamometer.ForceUnits);
            // Switching to newtons rewrites every stored start force as whole newtons, so each row
            // holds about 4.95 lb instead of 5, checked to 3 decimals.
            Assert.All(Settings(), s => Assert.Equal(FivePoundsInWholeNewtons, s.StartForcePounds.Value, 3));

            ChangeAppSettings("Pounds-Force", false, false, confirmed: true);
            Assert.Equal((ForceUnitsEnum.Pounds, "Pounds"), (AppUnits(), app.Dynamometer.ForceUnits));
            // After switching back to pounds, every setting matches the snapshot again.
            Assert.Equal(seeded, Settings());
            Ui.NoErrors();
        }

        [Fact]
        public void LeavingAppSettingsWithUnsavedChangesAsksFirstAndNoStays()
        {
            Open("App Settings");
            Ui.Wait<AppSettingsPage>();
            // One unsaved change, so Back has something to warn about.
            Ui.Switch("Legacy download", true);

            Ui.Tap("Back");

            // The logged alert records that it was answered No, and the page stays open without
            // saving.
            Ui.WaitForLog("[alert] Warning: Going back will lose any unsaved changes. Proceed? [Yes / No] -> No");
            Assert.IsType<AppSettingsPage>(Ui.Top());
            // The switch change was not stored.
            Assert.False(Phone.Run(() => AppSettingRepository.Instance.UseLegacyDownload));
            Ui.NoErrors();
        }

        /// <summary>
        /// Disconnects (device bar), sets the app's units while disconnected, connects again and
        /// answers the popup that the units differ: the app's kept, or the HHD's.
        /// </summary>
        private static void ReconnectWithAppUnits(string units, bool keepTheApps)
        {
            var manager = DeviceManager.Instance.HandHeldDynamometerManager;
            Ui.Home();
            Ui.Tap("Disconnect");
            // The units are changed while disconnected, so the HHD still has its old units when
            // the connection comes back.
            Ui.WaitFor(() => !manager.CurrentSelectedDevice.IsConnected, "the HHD disconnected");
            ChangeAppSettings(units, false, false);
            Ui.Tap("Connect");
            // Connecting with units that differ raises the popup. The button text is taken from
            // its view model, so the tap does not depend on the wording.
            var choice = (ForceUnitsDifferViewModel)Ui.Wait<ForceUnitsDifferPopup>().BindingContext;
            Ui.Tap(keepTheApps ? choice.SelectDynoDataString : choice.SelectHhdString);
            // Waits for both the connection and the popup closing, so the caller sees the settled
            // units.
            Ui.WaitFor(() => manager.CurrentSelectedDevice.IsConnected && Screen.Popups.Count == 0, "the HHD connected");
        }

        [Fact]
        public void UnitsThatDifferOnConnectAreSettledAsChosen()
        {
            Ui.Connect(app.Dynamometer);
            var seeded = Settings();

            // Keeping the app's newtons switches the HHD to newtons.
            ReconnectWithAppUnits("Newtons", keepTheApps: true);
            Ui.WaitFor(() => app.Dynamometer.ForceUnits == "Newtons", "the HHD in newtons");
            Assert.Equal(ForceUnitsEnum.Newtons, AppUnits());

            // The app is set to pounds, but the HHD's newtons are chosen on connect, so the app
            // goes back to newtons.
            ReconnectWithAppUnits("Pounds-Force", keepTheApps: false);
            Assert.Equal((ForceUnitsEnum.Newtons, "Newtons"), (AppUnits(), app.Dynamometer.ForceUnits));
            // Taking the HHD's units converts the start forces just as a confirmed change in App
            // Settings does.
            Assert.All(Settings(), s => Assert.Equal(FivePoundsInWholeNewtons, s.StartForcePounds.Value, 3));

            // A confirmed change back to pounds restores both sides and the seeded settings.
            ChangeAppSettings("Pounds-Force", false, false, confirmed: true);
            Assert.Equal((ForceUnitsEnum.Pounds, "Pounds"), (AppUnits(), app.Dynamometer.ForceUnits));
            Assert.Equal(seeded, Settings());
            Ui.NoErrors();
        }
    }
}
