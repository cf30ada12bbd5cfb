/*
 * Drives the Download Tests screen against the fixture's dynamometer, which is loaded with saved
 * tests of known force samples, and checks the list, the result page and the e-mails. Both tests
 * download twice, to show that a second download still lists each test once. Download waits for
 * the busy popup to close, as seen in the phone log, and AssertListed reads the list's view
 * models. The legacy test changes the stored app setting through SetLegacyDownloadAndUnits and
 * restores it in finally, because the setting outlives the test.
 */
using System;
using System.IO;
using System.Linq;
using Android.StandIn;
using HHDApp.Database.Repositories;
using HHDApp.Pages.DownloadTestsPage;
using HHDApp.Pages.TrialDownloadResultPage;
using HHDApp.SelectionHelpers;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;
using Xamarin.Forms;
using Xunit;

namespace HHDApp.Tests
{
    /// <summary>
    /// Menu "Download Tests": the tests saved on the dynamometer, listed, opened and e-mailed.
    /// </summary>
    [Collection("App")]
    public class DownloadTests
    {
        /// <summary>
        /// AssertListed compares these exactly with the listed date, so the seconds must come
        /// through the download unchanged.
        /// </summary>
        private static readonly DateTime FirstDate = new DateTime(2024, 3, 5, 14, 7, 9);
        private static readonly DateTime SecondDate = new DateTime(2023, 12, 31, 23, 59, 58);

        private readonly AppFixture app;

        public DownloadTests(AppFixture app) => this.app = app;

        private string Outbox => Path.Combine(app.DataFolder, "external", "outbox");

        [Fact]
        public void DownloadListsOpensAndEmailsTheSavedTests()
        {
            Ui.Connect(app.Dynamometer);
            // The list should show peak 30 and average (10 + 30 + 20) / 3 = 20, and setting index
            // 0 should list as "Default Setting".
            int first = app.Dynamometer.AddSavedTest(new double[] { 10, 30, 20 }, FirstDate, 0);
            // The list should show peak 40 and average (5 + 15 + 40 + 20) / 4 = 20, with setting 3
            // listed under the custom name read on the next line.
            int second = app.Dynamometer.AddSavedTest(new double[] { 5, 15, 40, 20 }, SecondDate, 3);
            string customSetting = app.Dynamometer.GetCustomSetting(3).Name;
            Directory.CreateDirectory(Outbox);
            // Folders already in the outbox are set aside, so only this test's three mails are
            // counted.
            var sentBefore = Directory.GetDirectories(Outbox);
            Ui.Menu("Download Tests");
            // With legacy download off, the page binds the fast view model.
            Assert.IsType<DownloadTestsViewModelFast>(Ui.Wait<DownloadTestsPage>().BindingContext);

            Download();
            AssertListed(first, FirstDate, "Default Setting", 30, 20);
            AssertListed(second, SecondDate, customSetting, 40, 20);

            Ui.Choose<TrialDownloadResultViewModel>(r => r.TestNumber == second);
            Ui.Wait<TrialDownloadResultPage>();
            var texts = Ui.Visible().OfType<Label>().Select(label => label.Text).ToList();
            Assert.Contains("Test " + second, texts);
            // Only labels ending in lbf or % are kept, in screen order, so this check also fixes
            // their order.
            Assert.Equal(new[] { "20 lbf", "40 lbf", "20 lbf", "30 lbf", "50%" }, texts.Where(t => t.EndsWith("lbf") || t.EndsWith("%")));
            var graph = (LineSeries)Ui.Visible().OfType<PlotView>().Single().Model.Series.Single();
            Assert.Equal(new[] { 5.0, 15, 40, 20 }, graph.ItemsSource.Cast<DataPoint>().Select(p => p.Y));
            Ui.Tap("Email");
            Phone.PressBack();
            Ui.Wait<DownloadTestsPage>();
            Ui.Tap("Email Table");
            Ui.Tap("Email Time-Force");
            Ui.WaitFor(() => Phone.Log.Count(line => line.StartsWith("[email]")) == 3, "three e-mails sent");

            // Each new mail folder's files are read in name order and joined into one string, so a
            // subject line and its attachment can be matched together.
            var sent = Directory.GetDirectories(Outbox).Except(sentBefore).Select(folder => string.Concat(
                Directory.GetFiles(folder).OrderBy(f => f).Select(File.ReadAllText))).ToList();
            Assert.Equal(3, sent.Count);
            var table = sent.Single(mail => mail.Contains("Subject: DynoData downloaded Trials Table"));
            Assert.Contains(first + ",\"Default Setting\",30,20,", table);
            Assert.Contains(second + ",\"" + customSetting + "\",40,20,", table);
            var all = sent.Single(mail => mail.Contains("Subject: DynoData time-force points for all downloaded tests."));
            // The time-force mail puts each test in a column pair, with an empty column between
            // the pairs and the first test on the left.
            Assert.Contains($"\"Test ID\",\"{first}\",,\"Test ID\",\"{second}\",,", all);
            // At 0.05 s the first test reads 30 and the second reads 15, which are the second
            // sample of each.
            Assert.Contains("0.05,30,,0.05,15,,", all);
            var one = sent.Single(mail => mail.Contains("Subject: DynoData time-force points for downloaded test number " + second + "."));
            Assert.Contains("\"Test ID\",\"" + second + "\"", one);

            // A repeated download must not add rows, and AssertListed checks that test numbers
            // stay distinct.
            Download();
            AssertListed(first, FirstDate, "Default Setting", 30, 20);
            Ui.NoErrors();
        }

        [Fact]
        public void LegacyDownloadListsTheSavedTestsInTheAppsUnits()
        {
            Ui.Connect(app.Dynamometer);
            int first = app.Dynamometer.AddSavedTest(new double[] { 10, 30, 20 }, FirstDate, 0);
            SetLegacyDownloadAndUnits(true, ForceUnitsEnum.Newtons);
            try
            {
                Ui.Menu("Download Tests");
                Assert.IsType<DownloadTestsViewModelSlow>(Ui.Wait<DownloadTestsPage>().BindingContext);
                Download();
                Assert.Contains(Ui.Visible(), e => e is Label label && label.Text == "Peak Force (N)");
                // 30 lbf × 4.448 N/lbf = 133.4, which rounds to 133 N, and 20 lbf gives 88.96,
                // which rounds to 89 N.
                AssertListed(first, FirstDate, "Default Setting", 133, 89);
                Download();
                AssertListed(first, FirstDate, "Default Setting", 133, 89);
                Ui.NoErrors();
            }
            finally
            {
                SetLegacyDownloadAndUnits(false, ForceUnitsEnum.Pounds);
            }
        }

        /// <summary>Taps Download and waits until its busy popup has closed.</summary>
        private static void Download()
        {
            // Closes are counted before the tap, so a busy popup that closed earlier can't end the
            // wait.
            int closed = Phone.Log.Count(line => line.StartsWith("[popup closed] HHDApp.Pages.BusyPopup"));
            Ui.Tap("Download");
            Ui.WaitFor(() => Phone.Log.Count(line => line.StartsWith("[popup closed] HHDApp.Pages.BusyPopup")) > closed, "the busy popup closed");
        }

        private static void AssertListed(int number, DateTime date, string setting, double peak, double average)
        {
            var rows = Ui.Items<TrialDownloadResultViewModel>();
            Assert.Equal(rows.Count, rows.Select(r => r.TestNumber).Distinct().Count());
            var row = rows.Single(r => r.TestNumber == number);
            // Peak and average come in the app's current units, as the newton values in the legacy
            // test show.
            Assert.Equal((date, setting, peak, average), (row.DateAndTime, row.SettingString, row.PeakForceNonKpa.Value, row.AverageForceNonKpa.Value));
        }

        /// <summary>
        /// Runs on the phone's thread, and saving through the repository also updates the app's
        /// global variables.
        /// </summary>
        private static void SetLegacyDownloadAndUnits(bool legacy, ForceUnitsEnum units) => Phone.Run(() =>
        {
            var setting = AppSettingRepository.Instance.RetrieveSetting();
            setting.UseLegacyDownload = legacy ? 1 : 0;
            setting.ForceUnits = units.GetDatabaseStringForForceUnits();
            AppSettingRepository.Instance.SaveAndUpdateGlobalVariables(setting);
        });
    }
}
