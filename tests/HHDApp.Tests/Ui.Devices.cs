using System;
using System.Threading;

namespace HHDApp.Tests
{
    /// <summary>
    /// At a user's pace: the app drops a second press of the same button within a second
    /// (ApplicationHelpers.CheckForMultiplePresses: the menu, the device bar's buttons, Download,
    /// the e-mail buttons), so these wait until a second has passed since the last of them.
    /// </summary>
    public static partial class Ui
    {
        private static DateTime lastUnhurried;

        public static void TapUnhurried(string text) => Unhurried(() => Tap(text));

        public static void MenuUnhurried(string item) => Unhurried(() => Menu(item));

        public static void ConnectUnhurried(HhdSimulator.Dynamometer dynamometer) => Unhurried(() => Connect(dynamometer));

        private static void Unhurried(Action act)
        {
            var wait = lastUnhurried.AddSeconds(1) - DateTime.UtcNow;
            if (wait > TimeSpan.Zero)
                Thread.Sleep(wait);
            act();
            lastUnhurried = DateTime.UtcNow;
        }
    }
}
