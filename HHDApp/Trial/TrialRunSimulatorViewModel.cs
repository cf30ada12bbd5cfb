using System;

namespace HHDApp.Trial
{
    /// <summary>
    /// Trial execution using the simulator.
    /// </summary>
    public class TrialRunSimulatorViewModel : TrialRunBaseViewModel
    {
        #region Public Instance Methods

        /// <summary>
        /// Performs a simulated trial.
        /// </summary>
        /// <param name="setting"></param>
        public void SimulateTrial(Database.Models.HHDSettingOption setting)
        {
            InitializeTrial(setting);

            // stuck with 40Hz, the fastest device speed, because the simulator
            // can't run device specific timings.
            int totalDataCount = (int)(TestDuration.Value * 40);
            // Without a start force setting, a random start force from 0.1 to 19.9 is used.
            double startForce = StartForcePounds ?? (0.1 * (Database.DebugData.RandomItemGenerator.Generator.Next(1, 200)));
            double deviceFreq = 2.5 + (2.5 * (Database.DebugData.RandomItemGenerator.Generator.NextDouble()));
            double deviceAmplitude = 70 + (50 * (Database.DebugData.RandomItemGenerator.Generator.NextDouble()));

            DateTime receivedTime = DateTime.Now;

            // this first value is sent in order for HandleNextForceReceived
            // to skip the initial zero data.
            HandleNextForceReceived(65.12, receivedTime);

            for (int counter = 1; ((TrialRunning == true) && counter < (totalDataCount + 1)); counter++)
            {
                // The curve runs from startForce toward deviceAmplitude, with deviceFreq of 2.5 to
                // 5 radians over the whole trial so it rises and then falls.
                double forcePoint = startForce + ((deviceAmplitude - startForce) * Math.Sin((deviceFreq * counter) / totalDataCount));

                if (forcePoint < 0)
                {
                    forcePoint = 0;
                }

                // Times are spaced by DataIntervalSeconds, so the trial's timing follows these
                // stamps and not the wall clock.
                HandleNextForceReceived(forcePoint, receivedTime.AddSeconds(counter * DataIntervalSeconds));
            }
        }

        #endregion Public Instance Methods

        #region Protected Instance Properties

        protected override bool IsSimulated => true;

        #endregion Protected Instance Properties

        #region Protected Instance Methods

        protected override void StopDeviceStream()
        {
            // simulator has no device - nothing to stop
        }

        #endregion Protected Instance Methods
    }
}
