using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.StandIn;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using OxyPlot.Series;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace HHDApp.Tests
{
    public static partial class Ui
    {
        /// <summary>The text of the first visible label after the label with this text.</summary>
        public static string TextAfter(string label) => Phone.Run(() => AfterLabel<Label>(label)?.Text);

        /// <summary>Taps the first visible button after the label with this text and answers its action sheet.</summary>
        public static void ChooseFromSheet(string label, string answer)
        {
            Screen.Answer(answer);
            Tap(Phone.Run(() => AfterLabel<Button>(label).Text));
            WaitForLog("-> " + answer);
        }

        /// <summary>On the run trial page: a new muscle group made on its own page, then the setting.</summary>
        public static void NewMuscleGroupAndSetting(string muscleGroup, string setting)
        {
            ChooseFromSheet("Muscle", "Create new Muscle Group");
            Wait<HHDApp.Pages.MuscleGroupPage.MuscleGroupPage>();
            Type("Name", muscleGroup);
            Tap("Save");
            Wait<HHDApp.Pages.RunTrialPage.RunTrialPage>();
            WaitFor(() => AfterLabel<Button>("Muscle").Text == muscleGroup, muscleGroup + " chosen");
            ChooseFromSheet("Setting", setting);
        }

        /// <summary>
        /// Waits until the app has sent the dynamometer nothing for 300 ms, as a user pauses before
        /// Start: the app awaits one dynamometer reply at a time, and a Start that overtakes the
        /// reply to a stop the app just sent leaves that stop repeating.
        /// </summary>
        public static void WaitUntilQuiet(HhdSimulator.Dynamometer dynamometer)
        {
            var since = DateTime.UtcNow;
            WaitFor(() => DateTime.UtcNow - (dynamometer.LastHeard > since ? dynamometer.LastHeard : since) > TimeSpan.FromMilliseconds(300),
                "the dynamometer idle");
        }

        /// <summary>The forces the visible graph shows.</summary>
        public static List<double> GraphForces() => Phone.Run(() =>
            ((LineSeries)Visible().OfType<OxyPlot.Xamarin.Forms.PlotView>().First().Model.Series[0]).ItemsSource
                .Cast<OxyPlot.DataPoint>().Select(p => p.Y).ToList());

        /// <summary>Changes a stored setting for the length of a test; dispose puts it back.</summary>
        public static IDisposable WithSetting(string name, Action<HHDSettingOption> change)
        {
            var repository = HHDSettingOptionRepository.Instance;
            var before = Phone.Run(() => repository.GetAll().First(s => s.Name == name));
            var changed = Phone.Run(() => repository.GetById(before.Id));
            change(changed);
            Phone.Run(() => repository.Save(changed));
            return new Restorer(() => Phone.Run(() => repository.Save(before)));
        }

        /// <summary>Connects for the length of a test; dispose disconnects again if it was found disconnected.</summary>
        public static IDisposable ConnectedFor(HhdSimulator.Dynamometer dynamometer)
        {
            var manager = HHDApp.Devices.DeviceManager.Instance.HandHeldDynamometerManager;
            bool wasConnected = Phone.Run(() => manager.CurrentSelectedDevice?.IsConnected == true);
            Connect(dynamometer);
            return new Restorer(() =>
            {
                if (wasConnected)
                    return;
                Home();
                Tap("Disconnect");
                WaitFor(() => !manager.CurrentSelectedDevice.IsConnected && !dynamometer.IsConnected, "the dynamometer disconnected");
            });
        }

        /// <summary>The newest mail in the outbox: its text and its attachments' texts.</summary>
        public static (string Mail, string[] Attachments) NewestMail()
        {
            var folder = LastMail();
            var attachments = Directory.GetFiles(folder).Where(f => Path.GetFileName(f) != "mail.txt").Select(File.ReadAllText);
            return (File.ReadAllText(Path.Combine(folder, "mail.txt")), attachments.ToArray());
        }

        private static T AfterLabel<T>(string label) where T : Element =>
            Visible().SkipWhile(e => !(e is Label l && l.Text == label)).Skip(1).OfType<T>().FirstOrDefault();

        private class Restorer : IDisposable
        {
            private readonly Action action;

            public Restorer(Action action) => this.action = action;

            public void Dispose() => action();
        }
    }
}
