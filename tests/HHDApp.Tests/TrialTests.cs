using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.StandIn;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.Devices;
using HHDApp.Pages.MainPage;
using HHDApp.Pages.ManageQuickTestsPage;
using HHDApp.Pages.ManageSettingsPage;
using HHDApp.Pages.RunTrialPage;
using HHDApp.Pages.SettingPage;
using HHDApp.Pages.SubjectPage;
using HHDApp.Pages.SubjectResultsPage;
using HHDApp.Pages.TrialResultPage;
using HHDApp.SelectionHelpers;
using HHDApp.Trial;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace HHDApp.Tests
{
    /// <summary>
    /// Trials run on the stand-in dynamometer as a user runs them: standard and quick tests, the
    /// auto-clear and dynamometer-button modes, and the stored results reviewed.
    /// </summary>
    [Collection("App")]
    public class TrialTests
    {
        private readonly AppFixture app;

        public TrialTests(AppFixture app) => this.app = app;

        [Fact]
        public void StandardTrialIsStoredForTheSubjectThenClearedOrDeleted()
        {
            string name = Ui.Unique("Trial ");
            using var connected = Ui.ConnectedFor(app.Dynamometer);
            Ui.Tap("Add Subject");
            Ui.Wait<SubjectPage>();
            Ui.Type("Last Name", name);
            Ui.Type("First Name", "Ann");
            Ui.Tap("Save");
            Ui.Wait<SubjectResultsPage>();
            // AutoClear 0 keeps a finished trial on screen until Clear, and TestDuration 1 ends
            // each trial by time after one second.
            using (Ui.WithSetting("Default", s => { s.AutoClear = 0; s.TestDuration = 1; }))
            {
                Ui.Tap("New Test");
                var trial = (RunTrialViewModel)Ui.Wait<RunTrialPage>().BindingContext;
                Ui.NewMuscleGroupAndSetting("Grip " + name, "Default");
                app.Dynamometer.ApplyForce(20);
                Ui.Tap("Start");
                // ClearAndDeleteEnabled turns true only once the trial has ended, so it marks the
                // end of a timed run.
                Ui.WaitFor(() => trial.ClearAndDeleteEnabled, "the trial to end by time");

                // With a steady 20 lbf, the end, peak and average readings are all the same value.
                Assert.Equal(new[] { "20 lbf", "20 lbf", "20 lbf" }, new[] { "End", "Peak", "Average" }.Select(Ui.TextAfter));
                // One second of readings taken 0.025 s apart gives 1 / 0.025 = 40 points, each at
                // 20 lbf.
                Assert.Equal(Enumerable.Repeat(20.0, 40), Ui.GraphForces());
                // The last name is unique to this run, so Single finds exactly the subject this
                // test made.
                int subjectId = Phone.Run(() => SubjectRepository.Instance.GetAll().Single(s => s.LastName == name).Id);
                var first = Phone.Run(() => Results(r => r.SubjectId == subjectId)).Single();
                Assert.Equal((20.0, 20.0, 20.0), (first.PeakForcePounds, first.AverageForcePounds, first.EndForcePounds));
                // The duration is compared to three decimal places.
                Assert.Equal(1, first.DurationSeconds, 3);
                Assert.Equal(Enumerable.Repeat(20.0, 40), Phone.Run(() => Points(first.Id)));

                // Clear resets the display only; the check on the first trial's 40 stored points
                // further down shows the stored result survives.
                Ui.Tap("Clear");
                Assert.Equal("0 lbf", Ui.TextAfter("Peak"));
                Assert.Empty(Ui.GraphForces());

                app.Dynamometer.ApplyForce(30);
                Ui.Tap("Start");
                Ui.WaitFor(() => trial.ClearAndDeleteEnabled, "the second trial to end");
                // The second stored result is told apart from the first by its id.
                var second = Phone.Run(() => Results(r => r.SubjectId == subjectId)).Single(r => r.Id != first.Id);
                // The answer is queued before the tap so that the confirmation alert raised by
                // Delete is answered "Yes".
                Screen.Answer("Yes");
                Ui.Tap("Delete");
                Ui.WaitForLog("[alert] Confirm Deletion");
                // Deletion is polled until the subject has one result again and the second trial's
                // points are gone as well.
                Ui.WaitFor(() => Results(r => r.SubjectId == subjectId).Count == 1 && Points(second.Id).Count == 0, "the second trial deleted");
                Assert.Equal(40, Phone.Run(() => Points(first.Id)).Count);
            }
            Ui.NoErrors();
        }

        [Fact]
        public void AutoClearTrialsFollowEachOtherUntilStopped()
        {
            string muscleGroup = Ui.Unique("Squeeze ");
            using var connected = Ui.ConnectedFor(app.Dynamometer);
            // A stop threshold of 0 lbf ends each trial when the force falls back to zero, well
            // before the 5 s limit, and AutoClear 1 readies the next trial without a tap.
            using (Ui.WithSetting("Default", s => { s.AutoClear = 1; s.TestDuration = 5; s.UsesStopForceThreshold = 1; s.StopForceThresholdPounds = 0; }))
            {
                Ui.Tap("Begin Quick Test");
                var trial = (RunTrialViewModel)Ui.Wait<RunTrialPage>().BindingContext;
                Ui.NewMuscleGroupAndSetting(muscleGroup, "Default");
                // Zero force at Start lets the first trial wait for force instead of beginning at
                // once.
                app.Dynamometer.ApplyForce(0);
                Ui.Tap("Start");
                foreach (var (force, count) in new[] { (20.0, 1), (30.0, 2) })
                {
                    // Each trial starts at the start force and ends by the stop force.
                    app.Dynamometer.ApplyForce(force);
                    // Ten points at 0.025 s each are 0.25 s of readings, which is the lower bound
                    // of the duration range checked below.
                    Ui.WaitFor(() => trial.TrialManager.TrialRunner.DataPoints.Count >= 10, "the trial at " + force + " lbf");
                    app.Dynamometer.ApplyForce(0);
                    // Dropping to 0 lbf ends the trial, and the stored count grows to 1 and then
                    // to 2.
                    Ui.WaitFor(() => QuickTestsOf(muscleGroup).Count == count, "trial " + count + " stored");
                }
                Ui.Tap("Stop");
                Ui.WaitFor(() => !app.Dynamometer.IsStreaming, "the stream to stop");

                var stored = Phone.Run(() => QuickTestsOf(muscleGroup));
                // Results are ordered by id, so the peaks appear in the order the trials ran: 20,
                // then 30.
                Assert.Equal(new[] { 20.0, 30.0 }, stored.Select(r => r.PeakForcePounds));
                // Each trial ended on the drop to zero, so its end force is 0.
                Assert.All(stored, r => Assert.Equal(0, r.EndForcePounds));
                Assert.All(stored, r => Assert.InRange(r.DurationSeconds, 0.25, 4.5));
                Assert.Equal("0 lbf", Ui.TextAfter("Peak"));
            }
            Ui.NoErrors();
        }

        [Fact]
        public void DynamometerButtonsStartAndClearTrials()
        {
            string muscleGroup = Ui.Unique("Pinch ");
            using var connected = Ui.ConnectedFor(app.Dynamometer);
            // A zero-second time delay with the dynamometer's buttons switched on makes Start arm
            // the device's Start button instead of starting a trial.
            using (Ui.WithSetting("Default", s => { s.StartType = "TimeDelay"; s.StartTimeDelaySeconds = 0; s.UsesDynamometerButtons = 1; s.TestDuration = 1; }))
            {
                Ui.Tap("Begin Quick Test");
                var manager = ((RunTrialViewModel)Ui.Wait<RunTrialPage>().BindingContext).TrialManager;
                Ui.NewMuscleGroupAndSetting(muscleGroup, "Default");
                // Pausing until the app has sent nothing for 300 ms keeps this Start from
                // overtaking the reply to an earlier command.
                Ui.WaitUntilQuiet(app.Dynamometer);
                app.Dynamometer.ApplyForce(15);
                Ui.Tap("Start");
                Ui.WaitFor(() => Ui.Visible().Any(e => e is Label l && l.Text == "HHD button: Start"), "the dynamometer's Start button armed");
                // Arming the button stores nothing yet.
                Assert.Empty(Phone.Run(() => QuickTestsOf(muscleGroup)));

                app.Dynamometer.PressStart();
                // The button function switches to "Clear" once the one-second trial has ended.
                Ui.WaitFor(() => manager.DynamometerButtonPressFunction == "Clear", "the trial to end");
                var stored = Phone.Run(() => QuickTestsOf(muscleGroup)).Single();
                Assert.Equal(15, stored.PeakForcePounds);
                Assert.Equal(1, stored.DurationSeconds, 3);
                Assert.Equal("15 lbf", Ui.TextAfter("Peak"));

                // The device's Clear button resets the display and arms its Start button again.
                app.Dynamometer.PressClear();
                Ui.WaitFor(() => manager.DynamometerButtonPressFunction == "Start", "the Start button armed again");
                Assert.Equal("0 lbf", Ui.TextAfter("Peak"));

                Ui.Tap("Stop");
                // Stop releases the buttons (empty function) and ends the stream; the single
                // stored result stays.
                Ui.WaitFor(() => manager.DynamometerButtonPressFunction == "" && !app.Dynamometer.IsStreaming, "the buttons released");
                Assert.Single(Phone.Run(() => QuickTestsOf(muscleGroup)));
            }
            Ui.NoErrors();
        }

        [Fact]
        public void StartWithNoDynamometerConnectedRecordsNothing()
        {
            var manager = DeviceManager.Instance.HandHeldDynamometerManager;
            using var connected = Ui.ConnectedFor(app.Dynamometer);
            Ui.Tap("Disconnect");
            Ui.WaitFor(() => !manager.CurrentSelectedDevice.IsConnected && !app.Dynamometer.IsConnected, "the dynamometer disconnected");
            // The count of all stored results, taken before Start, to show afterwards that nothing
            // was added.
            int before = Phone.Run(() => Results(r => true)).Count;
            Ui.Tap("Begin Quick Test");
            Ui.Wait<RunTrialPage>();
            Ui.NewMuscleGroupAndSetting(Ui.Unique("Lift "), "Default");

            Ui.Tap("Start");

            Ui.WaitForLog("[alert] Not Connected");
            Assert.Equal(before, Phone.Run(() => Results(r => true)).Count);
            Assert.False(app.Dynamometer.IsStreaming);
            // As the alert says: "Select Device" in the menu connects it, once.
            Ui.Connect(app.Dynamometer);
            Assert.Single(Phone.Log, line => line.StartsWith("[toast] Successfully connected"));
            Ui.NoErrors();
        }

        [Fact]
        public void QuickTestIsStoredListedFilteredAndEmailed()
        {
            string description = Ui.Unique("Quick ");
            using var connected = Ui.ConnectedFor(app.Dynamometer);
            // The description doubles as the muscle group's name, which is what the picker filter
            // below matches on.
            RunQuickTest(description, 25);
            var stored = Phone.Run(() => Results(r => r.Description == description)).Single();
            // A quick test is stored without a subject.
            Assert.Null(stored.SubjectId);

            Ui.Home();
            Ui.Tap("Manage Quick Tests");
            var list = (ManageQuickTestsViewModel)Ui.Wait<ManageQuickTestsPage>().BindingContext;
            Assert.Contains(Ui.Items<HHDResultListItem>(), i => i.Result.Id == stored.Id);
            Ui.Pick("Muscle Group", description);
            // After the filter is chosen, the list must hold exactly this one result.
            Ui.WaitFor(() => list.Results.Select(i => i.Result.Id).SequenceEqual(new[] { stored.Id }), "only the quick test listed");

            Ui.Tap("Email Results");

            var (mail, attachments) = Ui.NewestMail();
            Assert.Contains("QuickTest results", mail);
            // The mail carries a single attachment, and it holds the description in quotes.
            Assert.Contains("\"" + description + "\"", Assert.Single(attachments));
            Ui.NoErrors();
        }

        [Fact]
        public void StoredResultIsReviewedEmailedAndDeleted()
        {
            string description = Ui.Unique("Review ");
            using var connected = Ui.ConnectedFor(app.Dynamometer);
            RunQuickTest(description, 40);
            var stored = Phone.Run(() => Results(r => r.Description == description)).Single();
            Ui.Home();
            Ui.Tap("Manage Quick Tests");
            Ui.Wait<ManageQuickTestsPage>();

            // Choosing the list item opens the stored result on its own page.
            Ui.Choose<HHDResultListItem>(i => i.Result.Id == stored.Id);

            Ui.Wait<TrialResultPage>();
            Assert.Equal(new[] { "40 lbf", "40 lbf" }, new[] { "Peak", "Average" }.Select(Ui.TextAfter));
            Assert.Contains(Phone.Run(() => Ui.Visible().ToList()), e => e is Label l && l.Text == "Test duration: 1 s");
            // The stored graph is the forty 40 lbf readings of the one-second test.
            Assert.Equal(Enumerable.Repeat(40.0, 40), Ui.GraphForces());

            Ui.Tap("Email");
            var csv = Assert.Single(Ui.NewestMail().Attachments);
            Assert.Contains("\"Description\",\"" + description + "\"", csv);
            // The first data row is the point at 0.025 s with force 40, followed by two empty
            // fields.
            Assert.Contains("0.025,40,,", csv);
            // Every one of the 40 readings ends its line with ",40,,"; the trailing '\r' is
            // trimmed so CRLF line ends match too.
            Assert.Equal(40, csv.Split('\n').Count(line => line.TrimEnd('\r').EndsWith(",40,,")));

            Screen.Answer("Yes");
            Ui.Tap("Delete");
            Ui.Wait<ManageQuickTestsPage>();
            // Deleting the result removes its time-force points as well.
            Assert.Empty(Phone.Run(() => Results(r => r.Id == stored.Id)));
            Assert.Empty(Phone.Run(() => Points(stored.Id)));
            Assert.DoesNotContain(Ui.Items<HHDResultListItem>(), i => i.Result.Id == stored.Id);
            Ui.NoErrors();
        }

        [Fact]
        public void MetronomeTrialLeftMidwayBeepsNoMoreAndEndedTrialsTakeNoMoreReadings()
        {
            using var connected = Ui.ConnectedFor(app.Dynamometer);
            // A 30 s trial with no stop threshold is still running when Back is tapped; at 120 bpm
            // the metronome beeps every 0.5 s.
            using (Ui.WithSetting("Default", s => { s.AutoClear = 0; s.TestDuration = 30; s.UsesStopForceThreshold = 0; s.UsesMetronome = 1; s.MetronomeCadenceBpm = 120; }))
            {
                Ui.Tap("Begin Quick Test");
                var runner = ((RunTrialViewModel)Ui.Wait<RunTrialPage>().BindingContext).TrialManager.TrialRunner;
                Ui.NewMuscleGroupAndSetting(Ui.Unique("Beat "), "Default");
                app.Dynamometer.ApplyForce(20);
                Ui.Tap("Start");
                Ui.WaitFor(Beeping, "the metronome's beep");
                // While the trial runs, its runner is one of the targets the dynamometer hands
                // force readings to.
                Assert.Contains(runner, Phone.Run(ForceHandlers));

                Ui.Tap("Back");
                Ui.Wait<MainPage>();
                // The beep already playing is allowed to finish before silence is checked.
                Ui.WaitFor(() => !Beeping(), "the last beep to end");
                // 1.5 s covers three beats at 120 bpm, so any metronome still running would be
                // heard.
                Assert.False(Phone.WaitUntil(Beeping, TimeSpan.FromSeconds(1.5)), "The metronome beeps on after its trial page was left.");
                // Leaving the page unsubscribes the runner from force readings.
                Assert.DoesNotContain(runner, Phone.Run(ForceHandlers));
            }
            RunQuickTest(Ui.Unique("Next "), 25);
            // After a later quick test ends, no TrialRunActualViewModel is left receiving
            // readings.
            Assert.DoesNotContain(Phone.Run(ForceHandlers), handler => handler is TrialRunActualViewModel);
            Ui.NoErrors();
        }

        [Fact]
        public void ChangingTheSettingWhileTheHhdsStartButtonWaitsEndsThatWait()
        {
            string muscleGroup = Ui.Unique("Press ");
            using var connected = Ui.ConnectedFor(app.Dynamometer);
            using (Ui.WithSetting("Default", s => { s.StartType = "TimeDelay"; s.StartTimeDelaySeconds = 0; s.UsesDynamometerButtons = 1; s.TestDuration = 1; }))
            {
                Ui.Tap("Begin Quick Test");
                var trial = (RunTrialViewModel)Ui.Wait<RunTrialPage>().BindingContext;
                Ui.NewMuscleGroupAndSetting(muscleGroup, "Default");
                Ui.WaitUntilQuiet(app.Dynamometer);
                Ui.Tap("Start");
                Ui.WaitFor(() => trial.TrialManager.DynamometerButtonPressFunction == "Start", "the dynamometer's Start button armed");

                Ui.Menu("Manage Settings");
                Ui.Wait<ManageSettingsPage>();
                // A null SettingNumber picks the default setting, the one this test changed.
                Ui.Choose<HHDSettingOption>(s => s.SettingNumber == null);
                Ui.Wait<SettingPage>();
                Ui.Switch("Use HHD buttons", false);
                Ui.Tap("Save");
                Ui.Wait<ManageSettingsPage>();
                Ui.Tap("Back");
                Ui.Wait<RunTrialPage>();

                // Turning the buttons off in the saved setting ends the wait for the device's
                // Start button and enables the on-screen Start.
                Ui.WaitFor(() => !trial.TrialManager.UsesDynamometerButtonsRunning && trial.StartEnabled, "the wait for the HHD's Start button ended");
                // With the wait ended, the button label shows no function after "HHD button: ".
                Assert.Contains(Phone.Run(() => Ui.Visible().ToList()), e => e is Label l && l.Text == "HHD button: ");
                app.Dynamometer.ApplyForce(15);
                // The pause again keeps Start from overtaking the app's last command to the
                // dynamometer.
                Ui.WaitUntilQuiet(app.Dynamometer);
                Ui.Tap("Start");
                Ui.WaitFor(() => trial.ClearAndDeleteEnabled, "the trial to end by time");
                Assert.Equal(15, Phone.Run(() => QuickTestsOf(muscleGroup)).Single().PeakForcePounds);
            }
            Ui.NoErrors();
        }

        /// <summary>A one-second quick test from the main page tile, with its own muscle group.</summary>
        private void RunQuickTest(string description, double force)
        {
            // One second with no auto-clear, so the trial ends by time and stays on screen; the
            // setting is restored when this block ends.
            using (Ui.WithSetting("Default", s => { s.AutoClear = 0; s.TestDuration = 1; }))
            {
                Ui.Tap("Begin Quick Test");
                var trial = (RunTrialViewModel)Ui.Wait<RunTrialPage>().BindingContext;
                // The same text names the new muscle group and, below, the description, so callers
                // can find the result either way.
                Ui.NewMuscleGroupAndSetting(description, "Default");
                Ui.Type("Description", description);
                app.Dynamometer.ApplyForce(force);
                Ui.Tap("Start");
                // Returns only after the quick test has ended and been stored.
                Ui.WaitFor(() => trial.ClearAndDeleteEnabled, "the quick test to end");
            }
        }

        /// <summary>
        /// Whether the stand-in phone's player of the start and metronome beeps plays one now, at
        /// full volume (the silent sound a trial screen plays when it opens is left out).
        /// </summary>
        private static bool Beeping()
        {
            // Reads the private field startTestPlayer and then its private mediaPlayer by
            // reflection; a null player gives null media and so no beep.
            var sounds = DependencyService.Get<LorsaLio.SoundPlayer.IPlaySounds>();
            var player = sounds.GetType().GetField("startTestPlayer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sounds);
            var media = (Android.Media.MediaPlayer)player?.GetType().GetField("mediaPlayer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(player);
            // Volume 1 marks a real beep, which sets apart the silent sound a trial screen plays
            // when it opens.
            return media != null && media.IsPlaying && media.Volume == 1;
        }

        /// <summary>The objects whose handlers the connected dynamometer hands its force readings to.</summary>
        private static List<object> ForceHandlers()
        {
            // The private field behind the ForceReceived event holds the combined delegate; it is
            // null when no handler is attached, which yields an empty list.
            var received = (Delegate)typeof(HandHeldDynamometerViewModel).GetField("ForceReceived", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(DeviceManager.Instance.HandHeldDynamometer);
            // Each handler's Target is the object that subscribed, so tests can look for a
            // specific trial runner.
            return received?.GetInvocationList().Select(handler => handler.Target).ToList() ?? new List<object>();
        }

        /// <summary>
        /// Ordered by id so tests can compare results in a fixed order.
        /// </summary>
        private static List<HHDResult> Results(Func<HHDResult, bool> fits) =>
            HHDResultRepository.Instance.GetAll().Where(fits).OrderBy(r => r.Id).ToList();

        /// <summary>
        /// Quick tests are the results with no subject; each one's muscle group option is looked up
        /// by id, and one that cannot be found does not match.
        /// </summary>
        private static List<HHDResult> QuickTestsOf(string muscleGroup) =>
            HHDResultRepository.Instance.GetAll().Where(r => r.SubjectId == null
                && HHDMuscleGroupOptionRepository.Instance.GetById(r.HHDMuscleGroupOptionId)?.Name == muscleGroup).OrderBy(r => r.Id).ToList();

        /// <summary>
        /// Forces ordered by elapsed time, so they compare directly with the graph and with the
        /// expected sequences.
        /// </summary>
        private static List<double> Points(int resultId) =>
            HHDTimeForcePointRepository.Instance.GetAll().Where(p => p.HHDResultId == resultId)
                .OrderBy(p => p.ElapsedTimeSeconds).Select(p => p.ForcePounds).ToList();
    }
}
