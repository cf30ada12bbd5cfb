/*
 * Checks the Contact Support form. Cancel closes it; Submit writes a submission folder, which is
 * checked line by line and deleted; an address without "@" is refused with nothing sent. An
 * exception passed to HandleException writes an error log and opens the form as an error report;
 * submitting that sends the zipped log and finishes the activity, so the test launches
 * MainActivity again for the tests that follow.
 */
using System;
using System.IO;
using System.Linq;
using Android.StandIn;
using HHDApp.DranoNex;
using HHDApp.Droid;
using HHDApp.Pages.ContactSupport;
using HHDApp.Pages.MainPage;
using Ionic.Zip;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace HHDApp.Tests
{
    [Collection("App")]
    public class SupportTests
    {
        /// <summary>
        /// Fills the fields shared by every test; only the name and address change.
        /// </summary>
        private static void FillIn(string name, string email)
        {
            Ui.Type("Name", name);
            Ui.Type("E-mail", email);
            Ui.Type("Phone", "555 0100");
            Ui.Type("Message", "The reading stays at zero.");
        }

        [Fact]
        public void ContactSupportSubmitsTheFormAndCancelCloses()
        {
            Ui.Home();
            Ui.Menu("Contact Support");
            Ui.Wait<ContactSupportPage>();
            Ui.Tap("Cancel");
            Ui.Wait<MainPage>();

            // The GUID suffix makes the name unique, so Ui.Submission finds this test's folder.
            var name = "Ada " + Guid.NewGuid().ToString("N");
            Ui.Menu("Contact Support");
            Ui.Wait<ContactSupportPage>();
            FillIn(name, "ada@example.com");
            Ui.Tap("Submit");
            var folder = Ui.Submission(name);
            var submission = File.ReadAllText(Path.Combine(folder, "submission.txt"));
            // The folder is deleted once read so that it does not collect between runs.
            Directory.Delete(folder, true);
            Ui.Wait<MainPage>();
            // Each expected line is matched together with its line break, so it has to be a whole
            // line.
            foreach (var line in new[] { "Kind: Question", "ApplicationName: DynoData", "CustomerName: " + name, "CustomerEmail: ada@example.com",
                "CustomerPhone: 555 0100", "CustomerMessage: The reading stays at zero.", "Tags: MobileApp, HHDApp, Android" })
                Assert.Contains(line + Environment.NewLine, submission);
            Ui.NoErrors();
        }

        [Fact]
        public void InvalidEmailIsTurnedAwayAndNothingSent()
        {
            Ui.Home();
            Ui.Menu("Contact Support");
            Ui.Wait<ContactSupportPage>();
            var name = "Bob " + Guid.NewGuid().ToString("N");
            FillIn(name, "bob.example.com");
            Ui.Tap("Submit");
            Ui.WaitForLog("[toast] Please enter valid e-mail address.");
            Assert.IsType<ContactSupportPage>(Screen.CurrentPage);
            // Nothing was sent for this name.
            Assert.Null(Ui.Submissions(name));
            Ui.NoErrors();
        }

        [Fact]
        public void ExceptionOpensTheErrorReportWhichSendsTheZippedLogAndEndsTheApp()
        {
            Ui.Home();
            var fault = "Fault " + Guid.NewGuid().ToString("N");
            // Runs HandleException on the phone's side with the fault text, so the log and the
            // report can be matched to this run.
            Phone.Run(() => new InvalidOperationException(fault).HandleException(true));
            Ui.Wait<ContactSupportPage>();
            Ui.WaitForLog("The program has behaved in an unexpected manner");
            var external = Android.App.Application.Context.GetExternalFilesDir(null).Path;
            // Waits until an error log in the external files folder holds the fault text.
            Ui.WaitFor(() => Directory.GetFiles(external, "Error Log *.txt").Any(f => File.ReadAllText(f).Contains(fault)), "the error log");

            var name = "Cy " + Guid.NewGuid().ToString("N");
            FillIn(name, "cy@example.com");
            Ui.Tap("Submit");
            var submission = Ui.Submission(name);
            Assert.Contains("Kind: ErrorReport", File.ReadAllText(Path.Combine(submission, "submission.txt")));
            using (var zip = ZipFile.Read(Directory.GetFiles(submission, "*.zip").Single()))
            {
                var log = zip.Entries.Single(e => e.FileName.StartsWith("Error Log "));
                var text = new MemoryStream();
                // Extracted into memory, so no file is written.
                log.ExtractWithPassword(text, "ZIP_PASSWORD_PLACEHOLDER");
                Assert.Contains(fault, System.Text.Encoding.UTF8.GetString(text.ToArray()));
            }
            Directory.Delete(submission, true);
            // After the report is sent, the fault is logged as a crash and the activity finishes.
            Ui.WaitForLog("[crash] System.Exception: System.InvalidOperationException: " + fault);
            Ui.WaitForLog("[activity] HHDApp.Droid.MainActivity finished");

            // Relaunches the app so that later tests start from the main page.
            Phone.Launch<MainActivity>();
            Ui.Wait<MainPage>();
        }
    }
}
