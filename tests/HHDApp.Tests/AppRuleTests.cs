/*
 * Runs app rules against the shared started app, with all app work inside Phone.Run and most
 * asserts there too. A custom setting is turned into its name and setting payloads and read back
 * under both force units. A saved test is decoded from its HHD bytes. The tests also cover the
 * password check, building each view model's page, the numeric entry's digit limits under a comma
 * culture, and the slider's steps around its range transition. Where a test changes shared state
 * (hardware units, culture, a saved result), it puts it back before it ends.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.StandIn;
using ElroRia;
using HHDApp.ContentViews.TopBar;
using HHDApp.Controls.CustomSlider;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.Devices;
using HHDApp.Devices.SettingInterpreters;
using HHDApp.Pages;
using HHDApp.Pages.AppSettingsPage;
using HHDApp.Pages.DownloadTestsPage;
using HHDApp.Pages.EnterPasswordPopup;
using HHDApp.Pages.ForceUnitsDifferPopup;
using HHDApp.Pages.MainPage;
using HHDApp.Pages.ManageMuscleGroupsPage;
using HHDApp.Pages.ManagePasswordPage;
using HHDApp.Pages.ManageQuickTestsPage;
using HHDApp.Pages.ManageSettingsPage;
using HHDApp.Pages.ManageSubjectsPage;
using HHDApp.Pages.MuscleGroupPage;
using HHDApp.Pages.RunTrialPage;
using HHDApp.Pages.SettingPage;
using HHDApp.Pages.SubjectPage;
using HHDApp.Pages.SubjectResultsPage;
using HHDApp.Pages.TrialDownloadResultPage;
using HHDApp.Pages.TrialResultPage;
using HHDApp.SelectionHelpers;
using HHDApp.SettingSynchronizer;
using LorsaLio.AppStructure;
using LorsaLio.ContactSupport;
using LorsaLio.Controls;
using LorsaLio.Data;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xunit;

namespace HHDApp.Tests
{
    /// <summary>
    /// The rules the jobs rest on, on the started app and its database.
    /// </summary>
    [Collection("App")]
    public class AppRuleTests
    {
        /// <summary>
        /// A saved test as the HHD sends it (0x53): test 300, 3 points of 10, 50 and 20 lb with
        /// zero 2000 and slope 12.50, peak at sample 2, custom setting 3, pounds, 2024-12-31
        /// 23:59:07 (month, day, year, hour, minute, second).
        /// </summary>
        private static readonly byte[] SavedTest =
        {
            0x01, 0x2C, 0x00, 0x03, 0x05, 0x5F, 0x00, 0x02, 0x07, 0xD0, 12, 50, 4, 0x02,
            0x12, 0x31, 0x24, 0x23, 0x59, 0x07,
            0x07, 0x53, 0x05, 0x5F, 0x06, 0xD6
        };

        /// <summary>
        /// Runs once for each unit, so the payloads are checked when the hardware reports pounds
        /// and again when it reports newtons.
        /// </summary>
        [Theory]
        [InlineData(ForceUnitsEnum.Pounds)]
        [InlineData(ForceUnitsEnum.Newtons)]
        public void CustomSettingComesBackFromItsHhdPayloads(ForceUnitsEnum units)
        {
            Phone.Run(() =>
            {
                var manager = DeviceManager.Instance.HandHeldDynamometerManager;
                // A device is added and selected only when none is selected yet, because this app
                // is shared and an earlier test may already have chosen one. HandHeldDynamometer
                // below is read after this step.
                if (manager.CurrentSelectedDevice == null)
                    manager.SelectDeviceAndAddIfNecessary(new HandHeldDynamometerViewModel(new MobileBluetoothDevice("00:80:25:01:16:5A", "HHD-01165A-0001", true)));
                var hhd = DeviceManager.Instance.HandHeldDynamometer;
                // The hardware units are saved here and restored before the assert, so a mismatch
                // still leaves the shared app's units as they were.
                var unitsBefore = hhd.HardwareForceUnits;
                hhd.HardwareForceUnits = units;

                var setting = HHDSettingOptionRepository.Instance.GetAll().First(s => s.SettingNumber == 4);
                setting.Name = "Grip strength";
                setting.Abbreviation = "GRIP";
                setting.StartForcePounds = 12;
                setting.UsesStopForceThreshold = 1;
                setting.StopForceThresholdPounds = 3;
                setting.TestDuration = 5;
                // The forces are rounded for the same units the hardware now reports before they
                // are encoded, so the whole-object compare below expects them to come back through
                // the payloads unchanged.
                setting.RoundForcesForUnits(units);

                HHDSettingOption received = null;
                // received starts null and is filled through ref: first from the name payload,
                // then from the setting payload. That gives one object to compare with the setting
                // it came from.
                CustomSettingInterpreter.HandleSettingNameReceived(ref received, CustomSettingInterpreter.CreatePayloadForName(setting));
                CustomSettingInterpreter.HandleSettingReceived(ref received, CustomSettingInterpreter.CreatePayloadForSetting(setting));
                hhd.HardwareForceUnits = unitsBefore;

                Assert.Equal(setting, received);
            });
        }

        [Fact]
        public void SavedTestPayloadDecodes()
        {
            // Only the decoding runs on the phone thread; the returned view model is checked
            // outside it.
            var test = Phone.Run(() => new TrialDownloadResultViewModel(SavedTest));

            Assert.Equal(300, test.TestNumber);
            Assert.Equal(new DateTime(2024, 12, 31, 23, 59, 7), test.DateAndTime);
            Assert.Equal(3, test.CustomSettingNumber);
            Assert.False(test.UsesKilopascals);
            Assert.Equal(50, test.PeakForcePounds, 6);
            // The expected times go 0.025 s per sample, so the peak at sample 2 comes at 2 × 0.025
            // = 0.05 s, matching the second point in the time list below.
            Assert.Equal(0.05, test.PeakForceTime, 6);
            // The forces and times are rounded to 6 places so that floating-point leftovers from
            // the conversion don't fail the exact sequence compare.
            Assert.Equal(new[] { 10.0, 50.0, 20.0 }, test.DataPoints.Select(p => Math.Round(p.ForcePounds, 6)));
            Assert.Equal(new[] { 0.025, 0.05, 0.075 }, test.DataPoints.Select(p => Math.Round(p.ElapsedTimeSeconds, 6)));
        }

        [Fact]
        public void PasswordCheckAcceptsTheSetPasswordOnly()
        {
            // The password is long, has spaces and non-ASCII letters, so the check is tested
            // beyond short ASCII input.
            var password = new string('p', 40) + " with spaces and Ünïcødé";

            Phone.Run(() =>
            {
                var passwords = PasswordSettingRepository.Instance;
                passwords.EnableAndResetPassword();
                passwords.UpdatePassword(password);

                Assert.True(passwords.IsPasswordCorrect(password));
                // Dropping only the first character must fail, so a near match is not accepted.
                Assert.False(passwords.IsPasswordCorrect(password.Substring(1)));
                // Disabling with the same password must succeed; the test ends by doing so.
                Assert.True(passwords.DisablePassword(password));
            });
        }

        [Fact]
        public void EveryViewLoadsWithItsViewModel()
        {
            Phone.Run(() =>
            {
                var setting = HHDSettingOptionRepository.Instance.GetById(1);
                var muscle = new HHDMuscleGroupUsed { Name = "Elbow flexion" };
                var used = HHDSettingUsed.CreateUsedForOption(setting);
                // The result needs saved muscle-group and setting-used rows first, because it
                // stores their ids as returned by Save; its own id is set from its Save so it can
                // be removed at the end.
                var result = new HHDResult
                {
                    HHDMuscleGroupUsedId = HHDMuscleGroupUsedRepository.Instance.Save(muscle),
                    HHDSettingUsedId = HHDSettingUsedRepository.Instance.Save(used),
                    HHDSettingOptionId = setting.Id,
                    Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now)
                };
                result.Id = HHDResultRepository.Instance.Save(result);

                var viewModels = new List<BaseViewModel>
                {
                    new MainViewModel(),
                    new ContactSupportViewModelUserRequest("HHD-01165A-0001"),
                    new ManageSubjectsViewModel(),
                    new SubjectViewModel(),
                    new SubjectResultsViewModel(1),
                    new ManageQuickTestsViewModel(),
                    new RunTrialViewModel(),
                    new TrialResultViewModel(result),
                    new ManageMuscleGroupsViewModel(),
                    new MuscleGroupViewModel(),
                    new ManageSettingsViewModel(),
                    new SettingViewModel(setting),
                    new AppSettingsViewModel(),
                    new ManagePasswordViewModel(),
                    new DownloadTestsViewModelFast(),
                    new DownloadTestsViewModelSlow(),
                    new TrialDownloadResultViewModel(SavedTest),
                    DeviceManager.Instance.HandHeldDynamometerManager,
                    new EnterPasswordViewModel(),
                    new ForceUnitsDifferViewModel(ForceUnitsEnum.Pounds, ForceUnitsEnum.Newtons),
                    new SettingSynchronizerViewModel(),
                };
                foreach (var viewModel in viewModels)
                {
                    // Each view model must produce a page whose BindingContext is that very
                    // instance, not a copy.
                    var page = ViewFactory.CreatePage(viewModel);

                    Assert.Same(viewModel, page.BindingContext);
                    // The cast means every page, popups included, must be a ContentPage with
                    // content set.
                    Assert.NotNull(((ContentPage)page).Content);
                    // Only full pages must hold a TopBarContentView somewhere among their
                    // descendants; popups are exempt.
                    if (!(page is PopupPage))
                        Assert.Contains(Descendants(page), e => e is TopBarContentView);
                }
                Assert.NotNull(new BusyPopup("Loading Tests").Content);

                // Only the result row is removed here; the muscle-group and setting-used rows
                // saved above stay in the database.
                HHDResultRepository.Instance.RemoveById(result.Id);
            });
        }

        [Fact]
        public void NumericEntryKeepsItsDigitLimitsAndReadsItsPeriodOnACommaPhone()
        {
            Phone.Run(() =>
            {
                var culture = CultureInfo.CurrentCulture;
                // de-DE uses a comma as decimal separator; the old culture is restored in finally
                // even if an assert fails.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    var entry = new ValidatedNumericCustomEntry { PlacesBeforeDecimal = 3, PlacesAfterDecimal = 1 };
                    entry.Text = "123.4";
                    // With 3 places before and 1 after the point, "1234.5" and then "1234" both
                    // have four digits before it and are refused, so the text stays "123.4".
                    // "12.5" fits and is kept.
                    entry.Text = "1234.5";
                    Assert.Equal("123.4", entry.Text);
                    entry.Text = "1234";
                    Assert.Equal("123.4", entry.Text);
                    entry.Text = "12.5";
                    Assert.Equal("12.5", entry.Text);

                    // Under de-DE, "12.5" must still read as 12.5 and not as 125 or a failure: the
                    // period counts as the decimal point whatever the culture.
                    Assert.Equal(12.5, ValidatedNumericCustomEntry.GetNullableDoubleForString(entry.Text));
                    Assert.Equal(12.5, ValidatedNumericCustomEntry.GetDoubleForString(entry.Text));
                    // Going the other way, 2.5 and 7.5 must come out with a period, not "2,5", so
                    // the entry accepts its own output.
                    entry.Text = ValidatedNumericCustomEntry.GetStringForDouble(2.5);
                    Assert.Equal("2.5", entry.Text);
                    entry.Text = ValidatedNumericCustomEntry.GetStringForNullableDouble(7.5, 1);
                    Assert.Equal("7.5", entry.Text);
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }
            });
        }

        [Fact]
        public void SliderStepsOverItsRangeTransitionAndKeepsAValueDraggedTo()
        {
            var values = Phone.Run(() =>
            {
                // Below the RangeTransition value the slider works to 1 decimal place, from it up
                // to 120 to whole numbers.
                var slider = new CustomSliderContentView { MaximumValue = 120, LowRangeDecimalPlaces = 1, HighRangeDecimalPlaces = 0, RangeTransition = 10 };
                var parts = Descendants(slider).ToList();
                var shown = new List<double>();
                // Press finds the single button with that text, sends it a click through
                // IButtonController and records CurrentValue, rounded to drop floating-point error
                // such as 10 − 0.1.
                void Press(string text)
                {
                    ((IButtonController)parts.OfType<Button>().Single(b => b.Text == text)).SendClicked();
                    shown.Add(Math.Round(slider.CurrentValue, 6));
                }
                // DragTo sets the bar's value and then sends DragCompleted, as a finished drag
                // would, and only after that reads CurrentValue.
                void DragTo(double value)
                {
                    var bar = parts.OfType<Slider>().Single();
                    bar.Value = value;
                    ((ISliderController)bar).SendDragCompleted();
                    shown.Add(Math.Round(slider.CurrentValue, 6));
                }

                // Traced against the expected list: at 10, "-" gives 9.9 and "+" gives 10. At 10,
                // "+" gives 11 and "-" gives 10. The drag gives 50. With the transition moved to
                // 20, 10 is in the low range, so "+" gives 10.1. At 20, "+" gives 21, "-" gives
                // 20, "-" gives 19.9. So at the transition value "+" takes a whole step and "-" a
                // tenth.
                slider.CurrentValue = 10;
                Press("-");
                Press("+");
                Press("+");
                Press("-");
                DragTo(50);
                slider.RangeTransition = 20;
                slider.CurrentValue = 10;
                Press("+");
                slider.CurrentValue = 20;
                Press("+");
                Press("-");
                Press("-");
                return shown;
            });

            Assert.Equal(new[] { 9.9, 10, 11, 10, 50, 10.1, 21, 20, 19.9 }, values);
        }

        /// <summary>
        /// Depth-first through LogicalChildren, each child listed before its own descendants; the
        /// starting element itself is not included.
        /// </summary>
        private static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => Descendants(child).Prepend(child));
    }
}
