/*
 * Checks the app's CSV exports through the UI. One test stores a muscle group and a subject with
 * unique names and generates debug results for them and for quick tests. It then exports the whole
 * database, counts the rows in each section against the result table and deletes what it stored.
 * The other test sets the default culture to German, which writes decimal commas, and checks that
 * the subject-results table and a trial's time-force points still use decimal points; the culture
 * is restored in finally.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.StandIn;
using HHDApp.Controls.AutoCompleteHelpers;
using HHDApp.Database.DebugData;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.Pages.ManageSubjectsPage;
using HHDApp.Pages.SubjectResultsPage;
using HHDApp.Pages.TrialResultPage;
using HHDApp.SelectionHelpers;
using LorsaLio.Data;
using Xunit;

namespace HHDApp.Tests
{
    [Collection("App")]
    public class ExportTests
    {
        [Fact]
        public void ExportDataMailsACsvOfTheWholeDatabase()
        {
            Ui.Home();
            // A GUID in the name lets this test's rows be told apart from data left by other
            // tests.
            var muscle = new HHDMuscleGroupOption { Name = "Export " + Guid.NewGuid().ToString("N"), Instructions = "", DisplayOrder = 99 };
            var subject = new Subject { FirstName = "Ada", LastName = muscle.Name, MoreInfo = "" };
            Phone.Run(() =>
            {
                HHDMuscleGroupOptionRepository.Instance.Save(muscle);
                SubjectRepository.Instance.Save(subject);
                var settings = HHDSettingOptionRepository.Instance.GetAll().ToList();
                ResultDebugItem.GenerateSubjectResults(subject.Id, new List<HHDMuscleGroupOption> { muscle }, settings);
                ResultDebugItem.GenerateQuickTestResults(1, new List<HHDMuscleGroupOption> { muscle }, settings);
            });
            // This is read after generation, so it holds every result the export should contain.
            var results = DataHelpers.Connection.Table<HHDResult>().ToList();

            Ui.Menu("Export Data");
            var mail = Ui.LastMail();
            Assert.Contains("Subject: DynoData all-data export", File.ReadAllText(Path.Combine(mail, "mail.txt")));
            var lines = File.ReadAllLines(Directory.GetFiles(mail, "ExportAllData_*.csv").Single());
            Assert.StartsWith("Subject,Date,Muscle Group,Setting,Peak Force (lbf)", lines[0]);
            // This is the index of the quick-test section's heading; subject rows lie between the
            // first heading and it, less one other line, which gives quickTests - 2.
            int quickTests = Array.FindIndex(lines, line => line.StartsWith("Description,Date,Muscle Group"));
            Assert.Equal(results.Count(r => r.SubjectId != null), quickTests - 2);
            // Quick-test rows fill every line after that heading.
            Assert.Equal(results.Count(r => r.SubjectId == null), lines.Length - quickTests - 1);
            Assert.Equal(results.Count(r => r.HHDMuscleGroupOptionId == muscle.Id && r.SubjectId == subject.Id),
                lines.Count(line => line.StartsWith("\"" + subject + "\",") && line.Contains("\"" + muscle.Name + "\"")));
            Assert.Contains(lines.Skip(quickTests), line => line.StartsWith("\"Description 0\",") && line.Contains("\"" + muscle.Name + "\""));
            Ui.NoErrors();

            // Removes what this test stored, so later tests see the database as it was before.
            Phone.Run(() =>
            {
                SubjectRepository.Instance.RemoveById(subject.Id);
                foreach (var quickTest in results.Where(r => r.HHDMuscleGroupOptionId == muscle.Id && r.SubjectId == null))
                    HHDResultRepository.Instance.RemoveById(quickTest.Id);
                HHDMuscleGroupOptionRepository.Instance.RemoveById(muscle.Id);
            });
        }

        [Fact]
        public void ExportsWriteNumbersWithADecimalPointOnAPhoneSetToADecimalComma()
        {
            var subject = Ui.StoreSubject(Ui.Unique("Comma"), "Eva");
            var result = Ui.StoreResult(subject, Ui.StoreMuscleGroup(Ui.Unique("Grip")), Ui.Setting(null), DateTime.Now, 10.5, 20.5, 12.5);
            var language = CultureInfo.DefaultThreadCurrentCulture;
            // German culture formats 20.5 as "20,5", which would clash with the commas that
            // separate the CSV fields.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                Ui.Home();
                Ui.Tap("Manage Subjects");
                Ui.Wait<ManageSubjectsPage>();
                Ui.Choose<SubjectAutoCompleteItem>(s => s.MySubject.Id == subject.Id);
                Ui.Wait<SubjectResultsPage>();

                Ui.Tap("Email Results");
                Ui.WaitForLog("\"DynoData results for ");
                var table = Assert.Single(Ui.NewestMail().Attachments).Split(Environment.NewLine);
                // 14.5 is the mean of the three samples, (10.5 + 20.5 + 12.5) / 3.
                Assert.EndsWith(",20.5,14.5,,,0.025", table[1]);

                Ui.Choose<HHDResultListItem>(r => r.Result.Id == result.Id);
                Ui.Wait<TrialResultPage>();
                Ui.Tap("Email");
                Ui.WaitForLog("\"DynoData time-force points for ");
                var points = Assert.Single(Ui.NewestMail().Attachments).Split(Environment.NewLine);
                Assert.Contains("\"Peak Force (lbf)\",\"20.5\",,", points);
                Assert.Contains("\"Peak Time (s)\",\"0.025\",,", points);
                Assert.Contains("0.025,10.5,,", points);
                Assert.Contains("0.05,20.5,,", points);
            }
            finally
            {
                // Restored even when an assertion fails, because the default culture applies to
                // the whole process.
                CultureInfo.DefaultThreadCurrentCulture = language;
            }
            Ui.NoErrors();
        }
    }
}
