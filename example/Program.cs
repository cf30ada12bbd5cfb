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
            Phone.Start("com.dynodata.hhdapp", dataFolder, Path.Combine(AppContext.BaseDirectory, "Assets"));
            new Dynamometer().PutInRange(bonded: true);

            Phone.Launch<MainActivity>();
            bool started = Phone.WaitUntil(() => Screen.CurrentPage is HHDApp.Pages.MainPage.MainPage && DatabaseExists());

            Console.WriteLine();
            Screen.Print();
            Console.WriteLine(started ? "Database: " + DataHelpers.Connection.DatabasePath : "The app did not start.");
            return started ? 0 : 1;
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
