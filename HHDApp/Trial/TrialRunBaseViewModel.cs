/*
 * Runs one force trial from a stream of readings. InitializeTrial copies a setting's start and
 * stop rules into the properties below, resets the per-trial flags and starts a 100 ms timeout
 * timer. Each reading then passes through HandleNextForceReceived, which waits out preparation (a
 * time delay or a start-force threshold), records points with AddDataPoint inside the test window,
 * and calls EndTrial when the window ends or force falls to the stop threshold. The timer callback
 * and the metronome loop run apart from the readings, share these flags, and stop once
 * TrialRunning turns false.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using Xamarin.Forms;

using LorsaLio;
using LorsaLio.Data;
using LorsaLio.SoundPlayer;

using HHDApp.Devices;
using HHDApp.Database.Models;
using HHDApp.SelectionHelpers;

namespace HHDApp.Trial
{
    /// <summary>
    /// Base used for performing a trial when the user taps the start button on TrialPage.
    /// </summary>
    public abstract class TrialRunBaseViewModel : TrialBaseViewModel
    {
        #region Private Constant Members
        
        /// <summary>
        /// Seconds between timed-out alerts while an auto-clear trial waits for its start force;
        /// 300 gives one alert every five minutes.
        /// </summary>
        private const int AutoClearWarnDelaySeconds = 300;
        /// <summary>
        /// After this many alerts the timer raises AutoClearTimedOut and stops. With 300 s spacing,
        /// that happens about 900 s after the first below-threshold reading.
        /// </summary>
        private const int AutoClearWarnsBeforeStopping = 3;
                
        #endregion Private Constant Members

        #region Instance Members
        
        // my assumptions is sometimes we receive an initial force of zero after getting
        // the instruction to start data stream.
        private bool anyDataReceived = false;

        /// <summary>
        /// Set when a TimeDelay trial anchors its start on the first counted reading, so later
        /// readings don't move it.
        /// </summary>
        private bool prepTimeDetermined = false;
        /// <summary>
        /// False during preparation. It turns true once the delay has passed or the start force is
        /// reached, and only then are points recorded and end conditions checked.
        /// </summary>
        private bool validDataReceived = false;
        /// <summary>
        /// Set together with validDataReceived. The preparation block is skipped afterwards, so the
        /// start cue and metronome fire once per trial.
        /// </summary>
        private bool prepTimeCompleted = false;
        /// <summary>
        /// Start of the recording window and time zero for the metronome beeps.
        /// </summary>
        private DateTime prepCompleteTime;
        /// <summary>
        /// End of the recording window; any reading at or after it ends the trial.
        /// </summary>
        private DateTime testCompleteTime;
        /// <summary>
        /// When set, the timer ends the trial once the current time passes it; null disables the
        /// timeout.
        /// </summary>
        private DateTime? testTimeoutTime;
        /// <summary>
        /// Readings are dropped until this time, and the first reading after it sets this back to
        /// null.
        /// </summary>
        private DateTime? autoClearDelayTime;

        /// <summary>
        /// Next metronome beep, recomputed from prepCompleteTime and beepCounter after each beep.
        /// </summary>
        private DateTime? nextBeepTime;
        private int beepCounter;

        private TrialGraphViewModelRunning currentTrialGraph;

        /// <summary>
        /// Count and sum of recorded points; the count also caps how many points one trial can
        /// take.
        /// </summary>
        private int allDataCounter = 0;
        private double allForceSum = 0;

        // these two variables are used to calculate peak force to end.              
        private int afterPeakDataCounter = 0;
        /// <summary>
        /// Sum of the points from the latest peak onward; it restarts at the peak value whenever a
        /// new peak appears.
        /// </summary>
        private double afterPeakForceSum = 0;
        /// <summary>
        /// When set, the timer shows a timed-out alert each time this passes and then pushes it
        /// AutoClearWarnDelaySeconds further.
        /// </summary>
        private DateTime? nextAutoClearWarnTime;
        /// <summary>
        /// Alerts shown so far in this trial; InitializeTrial resets it to zero.
        /// </summary>
        private int? autoClearWarnCount = 0;

        #endregion Instance Members

        #region Notification Events

        /// <summary>
        /// Raised by EndTrial after the end beep, whether the trial ended by time, by stop
        /// threshold or by timeout.
        /// </summary>
        public event EventHandler TrialFinished;
        /// <summary>
        /// Raised by the timer when the alert count reaches AutoClearWarnsBeforeStopping.
        /// </summary>
        public event EventHandler AutoClearTimedOut;

        #endregion Notification Events

        #region Public Instance Properties

        /// <summary>
        /// True from InitializeTrial until EndTrial, an abort or HandlePageDisappearing. While
        /// false, readings are ignored and the timer and metronome loop stop.
        /// </summary>
        public bool TrialRunning { get; private set; }

        public TrialGraphViewModelRunning CurrentTrialGraph
        {
            get => currentTrialGraph;
            set => SetProperty(ref currentTrialGraph, value);
        }

        /// <summary>
        /// Derived from the point count, not from the clock: 200 points at a 0.05 s interval give
        /// 10 s.
        /// </summary>
        public double ActualDuration => DataPoints.Count * DataIntervalSeconds;

        #endregion Public Instance Properties

        /// <summary>
        /// Copied from the setting by InitializeTrial and held for the rest of the trial.
        /// </summary>
        protected StartTypeEnum StartType { get; private set; }
        protected double? StartForcePounds { get; private set; }
        protected double? StartTimeDelaySeconds { get; private set; }
        protected bool UsesStopForceThreshold { get; private set; }
        protected double? StopForceThresholdPounds { get; private set; }
        protected bool UsesMetronome { get; private set; }
        protected double? MetronomeCadence { get; private set; }
        protected double? TestDuration { get; private set; }
        protected bool AutoClear { get; private set; }
        protected bool UsesDynamometerButtons { get; private set; }


        #region Public Instance Methods

        /// <summary>
        /// Resets counters, results and the graph for a fresh plot. DataPoints is emptied in place,
        /// so the list object itself is kept.
        /// </summary>
        public void ClearResults()
        {
            IsTrialCompleted = false;

            allDataCounter = 0;
            allForceSum = 0;
            afterPeakDataCounter = 0;
            afterPeakForceSum = 0;

            DataPoints.Clear();

            RealTimeForcePounds = 0;
            PeakForcePounds = 0;
            AverageForcePounds = 0;
            PeakForceTime = 0;
            PercentDecreasePeakToEnd = 0;
            AverageForcePoundsPeakToEnd = 0;

            CurrentTrialGraph?.ClearGraph();
        }

        /// <summary>
        /// Rebuilds the graph for the new duration and unit, then clears results.
        /// setting.TestDuration must have a value, or .Value throws.
        /// </summary>
        public void HandleSettingChanged(HHDSettingOption setting)
        {
            TestDuration = setting.TestDuration;
            UsesKilopascals = DataHelpers.BoolForInt(setting.UsesKilopascals);

            CurrentTrialGraph = new TrialGraphViewModelRunning(TestDuration.Value, UsesKilopascals);

            ClearResults();
        }

        /// <summary>
        /// Only clears TrialRunning and leaves the device stream open. HandleNextForceReceived then
        /// ignores readings, and the timer and metronome stop on their next check.
        /// </summary>
        public void AbortAutoClearTrial(bool playEndBeep = true)
        {
            TrialRunning = false;

            if (playEndBeep == true)
            {
                PlaySound(SoundType.EndBeep);
            }
        }

        /// <summary>
        /// Same as AbortAutoClearTrial, except the end beep always plays.
        /// </summary>
        public void AbortUsesDynamometerButtonsTrial()
        {
            TrialRunning = false;
            PlaySound(SoundType.EndBeep);
        }

        /// <summary>
        /// Stops the reading source first, then marks the trial stopped so the timer and metronome
        /// exit.
        /// </summary>
        public void HandlePageDisappearing()
        {
            StopDeviceStream();
            TrialRunning = false;
        }

        #endregion Public Instance Methods

        #region Protected Abstract Instance Methods

        /// <summary>
        /// Subclasses implement this to stop their reading source. EndTrial calls it only when the
        /// trial neither auto-clears nor uses the dynamometer buttons, so those trials keep
        /// streaming between runs.
        /// </summary>
        protected abstract void StopDeviceStream();

        #endregion Protected Abstract Instance Methods

        #region Protected Instance Properties

        /// <summary>
        /// When true, sounds, the start notification and the timeout timer are all skipped.
        /// </summary>
        protected abstract bool IsSimulated { get; }

        #endregion Protected Instance Properties

        #region Protected Instance Methods

        /// <summary>
        /// Must run before readings arrive. With autoClearDelay true, readings in the first 2000 ms
        /// are ignored.
        /// </summary>
        protected void InitializeTrial(HHDSettingOption setting, bool autoClearDelay = false)
        {
            StartType = StartTypeEnumHelper.GetStartTypeForDatabaseString(setting.StartType);
            StartForcePounds = setting.StartForcePounds;
            StartTimeDelaySeconds = setting.StartTimeDelaySeconds;
            UsesStopForceThreshold = DataHelpers.BoolForInt(setting.UsesStopForceThreshold);
            StopForceThresholdPounds = setting.StopForceThresholdPounds;
            UsesMetronome = DataHelpers.BoolForInt(setting.UsesMetronome);
            MetronomeCadence = setting.MetronomeCadenceBpm;
            UsesKilopascals = DataHelpers.BoolForInt(setting.UsesKilopascals);

            nextBeepTime = null;
            beepCounter = 0;

            TestDuration = setting.TestDuration;

            // Only a force-threshold start can auto-clear, and only the other start types can use
            // the dynamometer buttons. A force-threshold setting with UsesDynamometerButtons set
            // still gets false here.
            if (StartType == StartTypeEnum.ForceThreshold)
            {
                AutoClear = DataHelpers.BoolForInt(setting.AutoClear);
                UsesDynamometerButtons = false;
            }
            else
            {
                AutoClear = false;
                UsesDynamometerButtons = DataHelpers.BoolForInt(setting.UsesDynamometerButtons);
            }

            // A new list for every trial; the ClearResults call below empties this new list, not
            // the previous one.
            DataPoints = new List<HHDTimeForcePoint>();

            // The graph is kept from trial to trial and is created here only if none exists yet.
            if (CurrentTrialGraph == null)
            {
                CurrentTrialGraph = new TrialGraphViewModelRunning(TestDuration.Value, UsesKilopascals);
            }

            // A force-threshold trial with AutoClear keeps the previous results on screen until
            // its start force is reached, when they are cleared.
            if ((StartType == StartTypeEnum.TimeDelay) || (AutoClear == false))
            {
                ClearResults();
            }

            // Per-trial flags are reset so the first reading is discarded again and preparation
            // starts over.
            TrialRunning = true;
            anyDataReceived = false;
            validDataReceived = false;
            prepTimeDetermined = false;
            prepTimeCompleted = false;
            testTimeoutTime = null;
            nextAutoClearWarnTime = null;
            autoClearWarnCount = 0;

            if (autoClearDelay == true)
            {
                autoClearDelayTime = DateTime.Now.AddMilliseconds(2000);
            }

            // A timer is started on every call and runs until its callback returns false.
            StartTrialTimeoutTimer();
        }

        /// <summary>
        /// Processes one reading; subclasses call this for each force value along with its time of
        /// arrival.
        /// </summary>
        protected void HandleNextForceReceived(double forceValue, DateTime timeReceived)
        {
            // A reading inside the auto-clear delay is dropped without counting as the first
            // reading.
            if (autoClearDelayTime != null)
            {
                if (DateTime.Now < autoClearDelayTime.Value)
                {
                    return;
                }
                else
                {
                    autoClearDelayTime = null;
                }
            }

            // The first reading past the delay is discarded, even before TrialRunning is checked.
            if (anyDataReceived == false)
            {
                anyDataReceived = true;
                return;
            }

            // After the trial ends, readings still arriving from an open stream are ignored.
            if (TrialRunning == false)
            {
                return;
            }

            // Live force is shown during preparation as well as during recording.
            RealTimeForcePounds = forceValue;

            // handle preparation logic
            if (validDataReceived == false)
            {
                // The delay is anchored on the first counted reading. With a 3 s delay and 10 s
                // duration, a reading at time t gives prepCompleteTime t+3 and a provisional
                // testCompleteTime t+14.
                if ((StartType == StartTypeEnum.TimeDelay) && (prepTimeDetermined == false))
                {
                    prepCompleteTime = timeReceived.AddSeconds(StartTimeDelaySeconds.Value);
                    testCompleteTime = timeReceived.AddSeconds(StartTimeDelaySeconds.Value + TestDuration.Value + 1);
                    prepTimeDetermined = true;
                }

                if (StartType == StartTypeEnum.TimeDelay)
                {
                    // Once the delay passes, the window is re-based. A reading at t+3 gives
                    // testCompleteTime t+13 plus one interval, with the timeout one second after
                    // that.
                    if (timeReceived >= prepCompleteTime)
                    {
                        validDataReceived = true;
                        prepTimeCompleted = true;

                        // reset the test complete time to start when preparation is completed.
                        testCompleteTime = timeReceived.AddSeconds(TestDuration.Value + DataIntervalSeconds);
                        testTimeoutTime = testCompleteTime.AddSeconds(1);
                    }
                }
                else if (StartType == StartTypeEnum.ForceThreshold)
                {
                    // completes preparation if starting force requirement is achieved
                    if (forceValue >= StartForcePounds.Value)
                    {
                        // ensures plot starts with zero flat data.
                        if (AutoClear == true)
                        {
                            // Auto-clear trials clear the previous plot only now, so the new plot
                            // starts from this reading.
                            ClearResults();
                        }

                        // Same window as in the delay case, anchored on the reading that reached
                        // the start force.
                        validDataReceived = true;
                        prepCompleteTime = timeReceived;
                        prepTimeCompleted = true;
                        testCompleteTime = timeReceived.AddSeconds(TestDuration.Value + DataIntervalSeconds);
                        testTimeoutTime = testCompleteTime.AddSeconds(1);
                        nextAutoClearWarnTime = null;
                    }
                    else if (AutoClear == true)
                    {
                        // as long as there is data being received, the trial would be
                        // started by the exerter applying adequate force.
                        if (nextAutoClearWarnTime == null)
                        {
                            // While an auto-clear trial is below its start force, the timeout is
                            // disabled and the warning clock starts once, from the first such
                            // reading.
                            testTimeoutTime = null;
                            nextAutoClearWarnTime = timeReceived.AddSeconds(AutoClearWarnDelaySeconds);
                        }
                    }
                    else
                    {
                        if (testTimeoutTime == null)
                        {
                            // Without auto-clear, the start force must be reached within 10 s of
                            // the first below-threshold reading, or the timer ends the trial.
                            testTimeoutTime = timeReceived.AddSeconds(10);
                            nextAutoClearWarnTime = null;
                        }
                    }
                }


                // Start cue: a notification, plus a start beep unless the metronome will beep
                // instead. The metronome loop runs even in simulation, because PlaySound itself
                // stays silent there.
                if (prepTimeCompleted == true)
                {
                    // can't beep if running simulator because simulator send
                    // an arbitrary amount of data at a time.  If we beep for each
                    // data, the tones would blend into each other.
                    if (IsSimulated == false)
                    {
                        NotifyUser("Start trial");

                        if (UsesMetronome == false)
                        {
                            PlaySound(SoundType.StartBeep);
                        }
                    }

                    if (UsesMetronome == true)
                    {
                        StartBeepTimer();
                    }
                }
            }

            // this is moved outside of the above check so that data
            // can continue while the metronome is beeping
            if (validDataReceived == true)
            {
                // Both ends are inclusive, so a reading exactly at testCompleteTime is recorded
                // and then ends the trial.
                if ((timeReceived >= prepCompleteTime) && (timeReceived <= testCompleteTime))
                {
                    AddDataPoint(forceValue);
                }

                // The stop threshold is checked only before the end time. With a 5 lb threshold,
                // any reading of 4 lb after the start ends the trial.
                if (timeReceived >= testCompleteTime)
                {
                    EndTrial();
                }
                else if (UsesStopForceThreshold == true)
                {
                    if (forceValue <= StopForceThresholdPounds.Value)
                    {
                        EndTrial();
                    }
                }
            }
        }

        /// <summary>
        /// The loop spins without sleeping until IsTrialCompleted is set by EndTrial, or until the
        /// trial stops running without completing (aborted, or the page left).
        /// </summary>
        private void StartBeepTimer()
        {
            // Run in a separate thread and not use Device.StartTime, which
            // is simpler to code, because the timer speed varies significantly on 
            // different devices and having multiple available for use would make it
            // not a good choice.
            Task.Run(() =>
            {
                // A counter of 0 puts the first beep at prepCompleteTime; at cadence 60, later
                // beeps follow 1000 ms apart.
                beepCounter = 0;
                nextBeepTime = CalculateNextBeepTime();

                // Busy-waits without sleeping, and exits when EndTrial marks completion or the
                // trial stops running.
                while (IsTrialCompleted == false && TrialRunning == true)
                {
                    if (DateTime.Now > nextBeepTime)
                    {
                        PlaySound(SoundType.ShortBeep);

                        beepCounter++;
                        nextBeepTime = CalculateNextBeepTime();
                    }
                }
            });
        }

        /// <summary>
        /// Records one point and updates every running result from it.
        /// </summary>
        private void AddDataPoint(double forcePounds)
        {
            // ensure that we take as much data as requested because
            // at times if the test ends, the timer sometimes completes
            // prior to geting the data, resulting in a miscount of
            // data points.
            if (allDataCounter >= TestDuration.Value / DataIntervalSeconds)
            {
                // Caps the count: a 10 s duration at a 0.1 s interval allows 100 points, and any
                // extra readings are dropped.
                return;
            }

            allDataCounter++;
            allForceSum += forcePounds;
            afterPeakDataCounter++;
            afterPeakForceSum += forcePounds;

            // Time comes from the point count, so the first point sits at one interval rather than
            // at zero.
            double plotTime = allDataCounter * DataIntervalSeconds;
            HHDTimeForcePoint dataPoint = new HHDTimeForcePoint { ElapsedTimeSeconds = plotTime, ForcePounds = forcePounds };
            DataPoints.Add(dataPoint);

            CurrentTrialGraph.UpdateGraph(dataPoint);

            // Strictly greater, so an equal force leaves the peak and its time unchanged. A new
            // peak restarts the after-peak average at this single point.
            if (forcePounds > PeakForcePounds)
            {
                afterPeakDataCounter = 1;
                afterPeakForceSum = forcePounds;

                // we don't use actual here because if someone is producting a sine curve,
                // 0.0001 can get thrown off.
                PeakForcePounds = forcePounds;
                PeakForceTime = plotTime;
            }

            // Example: a peak of 50 followed by 40 gives a peak-to-end average of 45.
            AverageForcePounds = allForceSum / allDataCounter;
            EndForcePounds = forcePounds;
            AverageForcePoundsPeakToEnd = afterPeakForceSum / afterPeakDataCounter;

            // Percent drop from the peak to the latest point: peak 50 and latest 40 give -100 *
            // (40 - 50) / 50 = 20. Skipped while the peak is zero, to avoid dividing by zero.
            if (PeakForcePounds > 0)
            {
                PercentDecreasePeakToEnd = -100 * (forcePounds - PeakForcePounds) / PeakForcePounds;
            }
        }

        /// <summary>
        /// Beep n falls n * 60000 / cadence ms after prepCompleteTime, so beep 3 at 120 bpm comes
        /// 1500 ms in. Counting from the start rather than from the last beep keeps one late beep
        /// from shifting the rest.
        /// </summary>
        private DateTime CalculateNextBeepTime()
        {
            // A null cadence throws here, inside the metronome task, which ends that task.
            if (MetronomeCadence == null)
            {
                throw new Exception("Metronome Cadence unexpectedly does not have value.");
            }

            return prepCompleteTime.AddMilliseconds(beepCounter * (60 * 1000) / MetronomeCadence.Value);
        }

        /// <summary>
        /// Clears TrialRunning and sets IsTrialCompleted before the beep and the event, so the
        /// timer and metronome loop stop. The device's activity time is refreshed if a device
        /// exists.
        /// </summary>
        private void EndTrial()
        {
            var hHDDevice = DeviceManager.Instance.HandHeldDynamometer;
            hHDDevice?.ResetLastActivityTime();

            TrialRunning = false;
            IsTrialCompleted = true;
            RealTimeForcePounds = 0;
            System.Console.WriteLine("Test has ended and real time force set to 0.");

            // Auto-clear and dynamometer-button trials keep the stream open for the next trial.
            if ((AutoClear == false) && (UsesDynamometerButtons == false))
            {
                StopDeviceStream();
            }

            PlaySound(SoundType.EndBeep);
            TrialFinished?.Invoke(this, EventArgs.Empty);
        }

        private void NotifyUser(string message)
        {
            ApplicationHelpers.NotifyUser(message, false, false);
        }

        /// <summary>
        /// Every sound goes through here, so simulated trials stay silent.
        /// </summary>
        private void PlaySound(SoundType soundType)
        {
            if (IsSimulated)
            {
                // when running simulation, we don't need sound
                return;
            }

            ApplicationHelpers.PlaySound(soundType);
        }

        /// <summary>
        /// Ticks every 100 ms; returning false stops the timer and true keeps it running.
        /// </summary>
        private void StartTrialTimeoutTimer()
        {
            if (IsSimulated == true)
            {
                return;
            }

            // call 10 times per second so we have accuracy of .1 seconds in
            // calling timeout.
            Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
            {
                // Once the timeout passes, the timer stops either way; it ends the trial with an
                // alert only if the trial is still running.
                if (testTimeoutTime != null)
                {
                    if (DateTime.Now > testTimeoutTime)
                    {
                        if (TrialRunning == true)
                        {
                            // The message tells whether the start force was never reached or
                            // readings stopped arriving.
                            if ((StartType == StartTypeEnum.ForceThreshold) && (validDataReceived == false))
                            {
                                App.Current.MainPage.DisplayAlert("Trial Timed Out", "Force threshold for starting trial not achieved.", "OK");
                            }
                            else
                            {
                                App.Current.MainPage.DisplayAlert("Trial Timed Out", "Check device connection and run trial again.", "OK");
                            }

                            EndTrial();
                        }

                        return false;
                    }
                }

                if (nextAutoClearWarnTime != null)
                {
                    if (DateTime.Now > nextAutoClearWarnTime)
                    {
                        // The next alert is scheduled AutoClearWarnDelaySeconds ahead before
                        // TrialRunning is checked; if the trial has stopped, the timer ends
                        // instead.
                        nextAutoClearWarnTime = DateTime.Now.AddSeconds(AutoClearWarnDelaySeconds);

                        if (TrialRunning == true)
                        {
                            autoClearWarnCount++;

                            // The third alert raises AutoClearTimedOut and stops the timer,
                            // showing a different message from the usual alert.
                            if (autoClearWarnCount >= AutoClearWarnsBeforeStopping)
                            {
                                AutoClearTimedOut?.Invoke(this, EventArgs.Empty);
                                App.Current.MainPage.DisplayAlert("Trial Timed Out", "Trial has timed out multiple times. Device has been disconnected.", "OK");
                                return false;
                            }

                            App.Current.MainPage.DisplayAlert("Trial Timed Out", "Trial has timed out. Please run a trial or else press Stop button.", "OK");
                            return true;
                        }

                        return false;
                    }
                }

                // With no deadline reached, the timer keeps ticking until the trial stops.
                if (TrialRunning == false)
                {
                    return false;
                }

                return true;
            });
        }

        #endregion Protected Instance Methods
    }
}
