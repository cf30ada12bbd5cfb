/*
 * Works through the subject screens and checks the database behind them: adding, editing and
 * deleting a subject removes its result rows, a refused or duplicate save stores nothing, search
 * finds a subject by part of its name, and a subject's results can be filtered, opened, deleted
 * and mailed as a CSV. Subjects get Ui.Unique last names so that lookups by last name find only
 * this test's rows.
 */
using System;
using System.IO;
using System.Linq;
using Android.StandIn;
using HHDApp.Controls.AutoCompleteHelpers;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.Pages.ContactSupport;
using HHDApp.Pages.MainPage;
using HHDApp.Pages.ManageSubjectsPage;
using HHDApp.Pages.SubjectPage;
using HHDApp.Pages.SubjectResultsPage;
using HHDApp.Pages.TrialResultPage;
using HHDApp.SelectionHelpers;
using LorsaLio.Data;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace HHDApp.Tests
{
    /// <summary>
    /// Subjects and their results: add, edit and delete a subject; find it under Manage Subjects;
    /// list, filter, open, delete and e-mail its results.
    /// </summary>
    [Collection("App")]
    public class SubjectTests
    {
        private readonly AppFixture app;

        public SubjectTests(AppFixture app) => this.app = app;

        /// <summary>
        /// SingleOrDefault throws if two stored subjects share the last name; unique names keep
        /// that to at most one match.
        /// </summary>
        private static Subject Stored(string lastName) =>
            SubjectRepository.Instance.GetAll().ToList().SingleOrDefault(s => s.LastName == lastName);

        [Fact]
        public void SubjectIsAddedEditedAndDeletedWithItsResults()
        {
            string last = Ui.Unique("Add");
            Ui.Home();
            Ui.Tap("Add Subject");
            Ui.Wait<SubjectPage>();
            Ui.Type("Last Name", last);
            Ui.Type("First Name", "Ann");
            Ui.Type("More Info", "left-handed");
            Ui.Tap("Save");

            Ui.Wait<SubjectResultsPage>();
            var subject = Phone.Run(() => Stored(last));
            Assert.Equal(("Ann", "left-handed"), (subject.FirstName, subject.MoreInfo));
            // The results page shows the subject as "Last, First [More Info]".
            Ui.WaitFor(() => Ui.Visible().OfType<Xamarin.Forms.Label>().Any(l => l.Text == last + ", Ann [left-handed]"), "the subject's name on its results page");

            Ui.Tap("Edit Subject");
            Ui.Wait<SubjectPage>();
            Ui.Type("More Info", "right-handed");
            Ui.Tap("Save");
            Ui.Wait<SubjectResultsPage>();
            Assert.Equal("right-handed", Phone.Run(() => Stored(last)).MoreInfo);

            // A stored result gives the delete below result, force-point, muscle-group-used and
            // setting-used rows to remove.
            var result = Ui.StoreResult(subject, Ui.StoreMuscleGroup(Ui.Unique("Grip")), Ui.Setting(null), DateTime.Now, 10, 30, 20);
            Ui.Tap("Edit Subject");
            Ui.Wait<SubjectPage>();
            Screen.Answer("Yes");
            Ui.Tap("Delete");
            // The deletion is confirmed with a logged alert before the app returns to the main
            // page.
            Ui.WaitForLog("[alert] Confirm Delete");
            Ui.Wait<MainPage>();
            // Each table is checked by the stored result's ids, so every row it used must be gone.
            Phone.Run(() =>
            {
                var db = DataHelpers.Connection;
                Assert.Null(Stored(last));
                Assert.Equal(0, db.Table<HHDResult>().Count(r => r.Id == result.Id));
                Assert.Equal(0, db.Table<HHDTimeForcePoint>().Count(p => p.HHDResultId == result.Id));
                Assert.Equal(0, db.Table<HHDMuscleGroupUsed>().Count(m => m.Id == result.HHDMuscleGroupUsedId));
                Assert.Equal(0, db.Table<HHDSettingUsed>().Count(s => s.Id == result.HHDSettingUsedId));
            });
            Ui.NoErrors();
        }

        [Fact]
        public void NewSubjectTheDatabaseRefusesToSaveStaysOpenWithItsEdits()
        {
            string last = Ui.Unique("Refused");
            Ui.Home();
            Ui.Tap("Add Subject");
            var page = Ui.Wait<SubjectPage>();
            Ui.Type("Last Name", last);
            Ui.Type("First Name", "Ann");
            using (Ui.DatabaseWritesLocked())
            {
                Ui.Tap("Save");
                Ui.Wait<ContactSupportPage>();
            }

            // The refused page stays under ContactSupportPage and keeps the typed last name, and
            // nothing is stored.
            Assert.Same(page, Ui.PageUnderTop());
            Assert.Equal(last, Phone.Run(() => ((SubjectViewModel)page.BindingContext).LastName));
            Assert.Null(Phone.Run(() => Stored(last)));
            // The refused save opened the support page exactly once.
            Assert.Single(Phone.Log, line => line.StartsWith("[page] HHDApp.Pages.ContactSupport.ContactSupportPage"));
            Ui.Home();
        }

        [Fact]
        public void IdenticalSubjectOrEmptyNameIsNotStored()
        {
            string last = Ui.Unique("Twin");
            Ui.StoreSubject(last, "Bo", "twin A");
            int subjects = Phone.Run(() => SubjectRepository.Instance.GetAll().Count());
            Ui.Home();
            Ui.Tap("Add Subject");
            Ui.Wait<SubjectPage>();
            Ui.Type("Last Name", last);
            Ui.Type("First Name", "Bo");
            Ui.Type("More Info", "twin A");
            Ui.Tap("Save");
            // The identical subject is refused with an alert.
            Ui.WaitForLog("[alert] Duplicate Subject: This subject is identical to another subject.");

            // Queued so that the alert raised on leaving the page is answered Yes.
            Screen.Answer("Yes");
            Ui.Tap("Back");
            Ui.Wait<MainPage>();
            Ui.Tap("Add Subject");
            Ui.Wait<SubjectPage>();
            Ui.Type("Last Name", last);
            Ui.Tap("Save");
            // A last name alone is not enough to save.
            Ui.WaitForLog("[toast] Enter missing subject information and try again");

            Assert.IsType<SubjectPage>(Ui.Top());
            // Neither attempt added a subject.
            Assert.Equal(subjects, Phone.Run(() => SubjectRepository.Instance.GetAll().Count()));
            Ui.NoErrors();
        }

        [Fact]
        public void ManageSubjectsFindsASubjectByPartOfItsNameAndOpensItsResults()
        {
            string last = Ui.Unique("Search");
            Ui.StoreSubject(last, "Cleo");
            // A second subject with the same first name must not match the search.
            Ui.StoreSubject(Ui.Unique("Other"), "Cleo");
            Ui.Home();
            Ui.Tap("Manage Subjects");
            Ui.Wait<ManageSubjectsPage>();
            // Drops the first three characters of the last name and adds a lower-case ", cl", so
            // the search matches part of the last name and the start of "Cleo" in lower case.
            Ui.Type("Search subjects", last.Substring(3) + ", cl");

            Assert.Equal(new[] { last + ", Cleo" }, Ui.Items<SubjectAutoCompleteItem>().Select(s => s.Name));
            Ui.Choose<SubjectAutoCompleteItem>(s => s.MySubject.LastName == last);
            Ui.Wait<SubjectResultsPage>();
            Assert.Equal(last + ", Cleo", Phone.Run(() => ((SubjectResultsViewModel)Ui.Top().BindingContext).SubjectName));
            Ui.NoErrors();
        }

        [Fact]
        public void SubjectResultsAreListedFilteredOpenedDeletedAndExported()
        {
            var subject = Ui.StoreSubject(Ui.Unique("Results"), "Dan");
            var standard = Ui.Setting(null);
            var custom = Ui.Setting(1);
            var grip = Ui.StoreMuscleGroup(Ui.Unique("Grip"));
            var knee = Ui.StoreMuscleGroup(Ui.Unique("Knee"));
            // Results at 2, 20 and 200 days old; the list shows them newest first.
            var recent = Ui.StoreResult(subject, grip, standard, DateTime.Now.AddDays(-2), 10, 40, 31);
            var older = Ui.StoreResult(subject, knee, standard, DateTime.Now.AddDays(-20), 5, 25, 15);
            var oldest = Ui.StoreResult(subject, grip, custom, DateTime.Now.AddDays(-200), 7, 17, 12);
            // A result of another subject, which must not appear in this subject's list.
            Ui.StoreResult(Ui.StoreSubject(Ui.Unique("Else")), grip, standard, DateTime.Now, 1, 2);
            Ui.Home();
            Ui.Tap("Manage Subjects");
            Ui.Wait<ManageSubjectsPage>();
            Ui.Choose<SubjectAutoCompleteItem>(s => s.MySubject.Id == subject.Id);
            Ui.Wait<SubjectResultsPage>();
            int[] Listed() => Ui.Items<HHDResultListItem>().Select(r => r.Result.Id).ToArray();

            Assert.Equal(new[] { recent.Id, older.Id, oldest.Id }, Listed());
            Ui.Pick("Muscle Group", grip.Name);
            // The grip filter keeps the two grip results.
            Assert.Equal(new[] { recent.Id, oldest.Id }, Listed());
            Ui.Pick("Setting", custom.Name);
            Assert.Equal(new[] { oldest.Id }, Listed());
            Ui.Pick("Setting", "Show All");
            // A From date 7 days back drops the 20- and 200-day results.
            Ui.PickDate("From", DateTime.Today.AddDays(-7));
            Assert.Equal(new[] { recent.Id }, Listed());
            // A From date one year back, with both filters on Show All, lists all three again.
            Ui.PickDate("From", DateTime.Today.AddYears(-1));
            Ui.Pick("Muscle Group", "Show All");
            Assert.Equal(new[] { recent.Id, older.Id, oldest.Id }, Listed());

            Ui.Choose<HHDResultListItem>(r => r.Result.Id == older.Id);
            var opened = Ui.Wait<TrialResultPage>();
            Assert.Equal(knee.Name, Phone.Run(() => ((TrialResultViewModel)opened.BindingContext).MuscleGroupName));
            Ui.Tap("Back");
            Ui.Wait<SubjectResultsPage>();

            Screen.Answer("Yes");
            // The delete button in the row is confirmed by the queued Yes; the result leaves both
            // the list and the table.
            Ui.TapInRow<HHDResultListItem>(r => r.Result.Id == older.Id, "Delete");
            Assert.Equal(new[] { recent.Id, oldest.Id }, Listed());
            Assert.Null(Phone.Run(() => DataHelpers.Connection.Table<HHDResult>().FirstOrDefault(r => r.Id == older.Id)));

            Ui.Tap("Email Results");
            Ui.WaitForLog("[email] to (no recipient): \"DynoData results for " + subject.LastName + ", Dan.\"");
            var outbox = Path.Combine(app.DataFolder, "external", "outbox");
            // The newest outbox folder, taken as the greatest name, holds the single
            // SubjectResults CSV.
            var csv = File.ReadAllLines(Directory.GetFiles(Directory.GetDirectories(outbox).Max(), "SubjectResults_*.csv").Single());
            Assert.Equal("Subject,Date,Muscle Group,Setting,Peak Force (lbf),Average Force (lbf),Peak Force (kPa),Average Force (kPa),Peak Time (s)", csv[0]);
            // Dates use the "g" format, the kPa columns are empty, and the peak time is 0.025 in
            // every row.
            string Row(HHDResult r, HHDMuscleGroupOption m, string setting, string forces) =>
                $"\"{subject.LastName}, Dan\",{DataHelpers.ConvertFromUnixTimestamp(r.Modified):g},\"{m.Name}\",\"{setting}\",{forces},,,0.025";
            // Both sides are sorted, so only the set of rows is checked, not their order; the
            // deleted result is absent.
            Assert.Equal(new[] { Row(recent, grip, standard.Name, "40,27"), Row(oldest, grip, custom.Name, "17,12") }.OrderBy(line => line), csv.Skip(1).OrderBy(line => line));
            Ui.NoErrors();
        }

        [Fact]
        public void EndDateBeforeStartDateIsRefusedWithANotice()
        {
            var subject = Ui.StoreSubject(Ui.Unique("Dates"));
            var result = Ui.StoreResult(subject, Ui.StoreMuscleGroup(Ui.Unique("Grip")), Ui.Setting(null), DateTime.Now.AddDays(-3), 10, 20);
            Ui.Home();
            Ui.Tap("Manage Subjects");
            Ui.Wait<ManageSubjectsPage>();
            Ui.Choose<SubjectAutoCompleteItem>(s => s.MySubject.Id == subject.Id);
            Ui.Wait<SubjectResultsPage>();

            // A To date two years back is before the one-year-back From date.
            Ui.PickDate("To", DateTime.Today.AddYears(-2));
            Ui.WaitForLog("[toast] End date cannot be before start date");
            // The refused date leaves the list unchanged.
            Assert.Equal(new[] { result.Id }, Ui.Items<HHDResultListItem>().Select(r => r.Result.Id));
            Ui.NoErrors();
        }
    }
}
