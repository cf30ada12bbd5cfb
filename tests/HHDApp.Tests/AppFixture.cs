using System;
using System.IO;
using HhdSimulator;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HHDApp.Tests
{
    /// <summary>
    /// The one app all tests that need the platform share, started exactly as example/ starts it:
    /// the stand-in phone over a fresh data folder, one bonded dynamometer in range, MainActivity
    /// launched, ready once the main page is up and the database exists.
    /// </summary>
    public class AppFixture : IDisposable
    {
        public AppFixture()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "HHDApp.Tests", Guid.NewGuid().ToString("N"));
            Dynamometer = Example.Program.Start(DataFolder) ?? throw new InvalidOperationException("The app did not start.");
        }

        public string DataFolder { get; }

        /// <summary>The bonded stand-in dynamometer in range.</summary>
        public Dynamometer Dynamometer { get; }

        public void Dispose() => Directory.Delete(DataFolder, true);
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
