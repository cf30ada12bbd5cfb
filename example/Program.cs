// Does the Android system's part and no more: a fresh data folder, one stand-in dynamometer in
// Bluetooth range, the app's main activity launched, the main thread run until the main page has
// appeared and the database exists, then the screen printed.
using System;
using System.IO;
using Android.StandIn;
using HHDApp.Droid;
using HhdSimulator;
using LorsaLio.Data;
using Xamarin.Forms.Platform.Android;

namespace Example
{
    public static class Program
    {
        public static int Main()
        {
            string dataFolder = Path.Combine(Path.GetTempPath(), "DynoData.example", Guid.NewGuid().ToString("N"));
            bool started = Start(dataFolder) != null;

            Console.WriteLine();
            Screen.Print();
            Console.WriteLine(started ? "Database: " + DataHelpers.Connection.DatabasePath : "The app did not start.");
            return started ? 0 : 1;
        }

        /// <summary>
        /// Starts the phone over dataFolder with a bonded dynamometer in range and launches the app;
        /// returns the dynamometer once the main page is up and the database made, else null.
        /// </summary>
        public static Dynamometer Start(string dataFolder)
        {
            Phone.Start("com.dynodata.hhdapp", dataFolder, Path.Combine(AppContext.BaseDirectory, "Assets"));
            var dynamometer = new Dynamometer();
            dynamometer.PutInRange(bonded: true);

            Phone.Launch<MainActivity>();
            return Phone.WaitUntil(() => Screen.CurrentPage is HHDApp.Pages.MainPage.MainPage && DatabaseExists()) ? dynamometer : null;
        }

        /// <summary>The database is there once its last table has been made.</summary>
        private static bool DatabaseExists()
        {
            try
            {
                return DataHelpers.TableExists(DataHelpers.Connection, "PasswordSetting");
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
