/*
 * Checks the platform services the app gets through the dependency service: the SQLite connection,
 * file writing and copying, password zip and unzip, the search entry's native input type and
 * on-screen notices. Some calls run on the phone's thread through Phone.Run. File paths are
 * checked against the fixture's data folder and the external files folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.StandIn;
using Android.Text;
using HHDApp.Pages.ManageSubjectsPage;
using Ionic.Zip;
using LorsaLio;
using LorsaLio.Controls;
using LorsaLio.Data;
using LorsaLio.FileOperations;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace HHDApp.Tests
{
    [Collection("App")]
    public class PlatformServiceTests
    {
        private readonly AppFixture app;

        public PlatformServiceTests(AppFixture app) => this.app = app;

        [Fact]
        public void DatabaseFileIsInTheAppsFolderAndItsConnectionIsKept()
        {
            var first = Phone.Run(() => DependencyService.Get<ISQLite>().GetConnection());
            var second = Phone.Run(() => DependencyService.Get<ISQLite>().GetConnection());

            // Repeated lookups return the same connection object.
            Assert.Same(first, second);
            Assert.StartsWith(app.DataFolder, first.DatabasePath);
            Assert.EndsWith("DynoData.db3", first.DatabasePath);
            Assert.True(File.Exists(first.DatabasePath));
        }

        [Fact]
        public void FilesAreWrittenCopiedOutZippedWithAPasswordAndUnzipped()
        {
            var files = Phone.Run(() => DependencyService.Get<IFileOperations>());
            files.WriteAllText(StorageLocation.Internal, "trial.csv", "Peak,12.5");
            string source = files.GetFullPath(StorageLocation.Internal, "trial.csv");
            string externalDir = Android.App.Application.Context.GetExternalFilesDir(null).Path;

            string copy = Phone.Run(() => files.CopyFile(source, StorageLocation.External, "trial-copy.csv"));
            string zip = Phone.Run(() => files.GetFullPathExternal("trial.zip"));
            // The copy in external storage is zipped with a password and then unzipped into a
            // folder under the data folder.
            bool zipped = files.ZipFiles(new List<string> { copy }, zip, "secret");
            string unzipped = Path.Combine(app.DataFolder, "unzipped");
            files.UnzipFile(zip, "secret", unzipped);

            Assert.StartsWith(app.DataFolder, source);
            Assert.Equal(externalDir, Path.GetDirectoryName(copy));
            Assert.Equal(externalDir, Path.GetDirectoryName(zip));
            Assert.True(zipped);
            Assert.Equal("Peak,12.5", File.ReadAllText(Path.Combine(unzipped, "trial-copy.csv")));
            // Unzipping with a wrong password throws.
            Assert.ThrowsAny<System.Exception>(() => files.UnzipFile(zip, "wrong", Path.Combine(app.DataFolder, "wrong")));

            string missing = Path.Combine(externalDir, "missing.csv");
            // One missing file fails the whole zip: the call returns false and no archive is left
            // behind.
            Assert.False(files.ZipFiles(new List<string> { copy, missing }, zip + "2", "secret"));
            Assert.False(File.Exists(zip + "2"));
            // Copying a file that doesn't exist gives back no path.
            Assert.Equal(string.Empty, Phone.Run(() => files.CopyFile(missing, StorageLocation.External, "x.csv")));
        }

        [Fact]
        public void ZipIsEncryptedWithAesAndAnEarlierZipCryptoZipStillUnzips()
        {
            var files = Phone.Run(() => DependencyService.Get<IFileOperations>());
            files.WriteAllText(StorageLocation.External, "aes.csv", "Peak,14.0");
            string csv = files.GetFullPath(StorageLocation.External, "aes.csv");
            string zip = files.GetFullPath(StorageLocation.External, "aes.zip");
            string earlier = files.GetFullPath(StorageLocation.External, "zipcrypto.zip");
            // When only a password is set, DotNetZip writes the older ZipCrypto encryption, and
            // the empty archive folder puts the entry at the root.
            using (var old = new ZipFile { Password = "secret" })
            {
                old.AddFile(csv, "");
                old.Save(earlier);
            }

            Assert.True(files.ZipFiles(new List<string> { csv }, zip, "secret"));
            using (var written = ZipFile.Read(zip))
            {
                // Reading entry headers needs no password, so each entry's algorithm can be
                // checked.
                Assert.All(written.Entries, e => Assert.Equal(EncryptionAlgorithm.WinZipAes256, e.Encryption));
            }
            files.UnzipFile(zip, "secret", Path.Combine(app.DataFolder, "aes"));
            // Unzipping must still accept an archive with the older encryption.
            files.UnzipFile(earlier, "secret", Path.Combine(app.DataFolder, "zipcrypto"));
            Assert.Equal("Peak,14.0", File.ReadAllText(Path.Combine(app.DataFolder, "aes", "aes.csv")));
            Assert.Equal("Peak,14.0", File.ReadAllText(Path.Combine(app.DataFolder, "zipcrypto", "aes.csv")));
        }

        [Fact]
        public void SearchEntryWithoutTextPredictionIsStillATextField()
        {
            Ui.Home();
            Ui.Tap("Manage Subjects");
            Ui.Wait<ManageSubjectsPage>();
            // The search entry's widget, as the platform makes it with the renderer the app exports.
            var (predicting, input) = Phone.Run(() =>
            {
                var entry = Ui.Visible().OfType<CustomEntry>().Single(e => e.Placeholder == "Search subjects");
                // The renderer registered for the entry's type is created and bound, as the
                // platform would do for the page.
                var renderer = (EntryRenderer)Activator.CreateInstance(Registrar.Registered.GetHandlerType(entry.GetType()), Android.App.Application.Context);
                renderer.SetElement(entry);
                return (entry.IsTextPredictionEnabled, renderer.Control.InputType);
            });

            Assert.False(predicting);
            // The expected input type is the text class with no suggestions and the
            // visible-password variation.
            Assert.Equal(InputTypes.ClassText | InputTypes.TextFlagNoSuggestions | InputTypes.TextVariationVisiblePassword, input);
            Ui.NoErrors();
        }

        [Fact]
        public void NoticesComeOnScreenAsToastOrSnackbar()
        {
            // A plain notice shows as a toast.
            ApplicationHelpers.NotifyUser("Settings saved");
            // The long notice asks for a snackbar.
            ApplicationHelpers.NotifyUser("Export finished", longMessage: true, useSnackbarOnAndroid: true);

            // Waits until both notices appear in the phone log.
            Assert.True(Phone.WaitUntil(() => Phone.Log.Contains("[toast] Settings saved")
                && Phone.Log.Contains("[snackbar] Export finished")));
        }
    }
}
