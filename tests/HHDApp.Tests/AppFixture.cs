using System;
using System.IO;
using Android.OS;
using Android.StandIn;
using LorsaLio.ContactSupport;
using LorsaLio.Controls;
using LorsaLio.Data;
using LorsaLio.Droid;
using LorsaLio.Droid.ContactSupport;
using LorsaLio.Droid.Controls;
using LorsaLio.Droid.Data;
using LorsaLio.Droid.FileOperations;
using LorsaLio.Droid.NotificationService;
using LorsaLio.Droid.SoundPlayer;
using LorsaLio.FileOperations;
using LorsaLio.NotificationService;
using LorsaLio.SoundPlayer;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace HHDApp.Tests
{
    /// <summary>
    /// The one app all tests that need the platform share: the stand-in phone started over a fresh
    /// data folder with the app head's assets, and the activity launched; ready once the app's
    /// database exists.
    /// </summary>
    public class AppFixture : IDisposable
    {
        public AppFixture()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Program.sln")))
                root = Path.GetDirectoryName(root);
            DataFolder = Path.Combine(Path.GetTempPath(), "HHDApp.Tests", Guid.NewGuid().ToString("N"));
            Phone.Start("com.dynodata.hhdapp", DataFolder, Path.Combine(root, "003_HHDApp", "Assets"));
            Phone.Launch<StartActivity>();
            Phone.WaitUntil(DatabaseCreated);
        }

        private static bool DatabaseCreated()
        {
            try
            {
                return DataHelpers.TableExists(DataHelpers.Connection, nameof(HHDApp.Database.Models.PasswordSetting));
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string DataFolder { get; }

        public void Dispose() => Directory.Delete(DataFolder, true);

        /// <summary>
        /// Starts the platform services as the app head's MainActivity will, and the app.
        /// </summary>
        private class StartActivity : FormsAppCompatActivity
        {
            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                Forms.Init(this, savedInstanceState);
                CrossCurrentActivity.Current.Init(this, savedInstanceState);
                ApplicationSpecific.AppName = "DynoData";
                ApplicationSpecific.ExecutingAssembly = GetType().Assembly;
                ApplicationSpecific.MainActivity = this;
                ApplicationSpecific.DatabaseNameBase = "DynoData";
                ApplicationSpecific.DatabaseNameExtension = ".db3";
                ApplicationSpecific.FileProviderSuffix = "fileprovider";
                DependencyService.Register<ISQLite, SQLiteAndroid>();
                DependencyService.Register<IFileOperations, FileOperationsAndroid>();
                DependencyService.Register<IShowManual, ShowManualAndroid>();
                DependencyService.Register<INotificationService, NotificationServiceAndroid>();
                DependencyService.Register<IPlaySounds, PlaySoundsAndroid>();
                DependencyService.Register<IScreenSize, ScreenSizeAndroid>();
                DependencyService.Register<IApplicationInformation, ApplicationInformationAndroid>();
                DependencyService.Register<ElroRia.IDevComMobileManager, ElroRia.DevComManagerDroid>();
                LoadApplication(new App());
            }
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
