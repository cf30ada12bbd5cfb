/*
 * Fills the database with made-up test results for debugging. The two public generators build
 * lists of past times and pass them to CreateResults. Quick tests are made one per call, with a
 * description and no subject; subject tests are made as one batch for a single subject.
 * CreateResults saves the results, then gives each one a random muscle group and setting option
 * and saves a used record for each. It runs a trial simulation with the chosen setting, copies its
 * figures into the result and saves the simulated force points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using DataHelpers = LorsaLio.Data.DataHelpers;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.Trial;

namespace HHDApp.Database.DebugData
{
    public class ResultDebugItem : DebugItemBase
    {
        /// <summary>
        /// The test time is stored in Modified as a Unix timestamp.
        /// </summary>
        private ResultDebugItem(int? subjectId, string description, DateTime testTime)
        {
            DataModel = new HHDResult
            {
                SubjectId = subjectId,
                Description = description,
                Modified = DataHelpers.ConvertToUnixTimestamp(testTime)
            };
        }

        #region Public Methods

        public static void GenerateQuickTestResults(
            int quickTestCount,
            List<HHDMuscleGroupOption> muscleGroupOptions,
            List<HHDSettingOption> settingOptions)
        {
            List<DateTime> resultTimes = new List<DateTime>();
            DateTime startingTime = DateTime.Now;
            for (int i = 0; i < quickTestCount; i++)
            {
                // Each pass moves back from the previous time by 1 to 3 days and shifts it between
                // 3 hours back and 3 forward, since Next excludes its upper bound. The quick-test
                // times therefore drift into the past one after another.
                startingTime = startingTime
                               .AddDays(RandomItemGenerator.Generator.Next(-3, 0))
                               .AddHours(RandomItemGenerator.Generator.Next(-3, 4));
                resultTimes.Add(startingTime);
                CreateResults(new List<DateTime> { startingTime }, null, "Description " + i, muscleGroupOptions, settingOptions);
            }
        }

        public static void GenerateSubjectResults(
            int subjectId, List<HHDMuscleGroupOption> muscleGroupOptions, List<HHDSettingOption> settingOptions)
        {
            // Next(3, 10) gives 3 to 9 tests for the subject.
            int testCount = RandomItemGenerator.Generator.Next(3, 10);
            if (testCount == 0)
            {
                return;
            }
            List<DateTime> resultTimes = new List<DateTime>();
            DateTime startingTime = DateTime.Now;
            for (int i = 0; i < testCount; i++)
            {
                // Each test falls 6 to 20 days before the one added before it, so the list runs
                // from newest to oldest.
                startingTime = startingTime.AddDays(RandomItemGenerator.Generator.Next(-20, -5));
                resultTimes.Add(startingTime);
            }

            CreateResults(resultTimes, subjectId, null, muscleGroupOptions, settingOptions);
        }

        #endregion

        #region Private Methods

        private static void CreateResults(List<DateTime> resultTimes, int? subjectId, string description,
            List<HHDMuscleGroupOption> muscleGroupOptions, List<HHDSettingOption> settingOptions)
        {
            List<ResultDebugItem> debugItems = new List<ResultDebugItem>();
            int resultsCount = resultTimes.Count;
            if (resultsCount == 0)
            {
                return;
            }

            // The times are read from the end of the list, so the items are created oldest first.
            // With times [t0, t1, t2], i = 0 takes t2.
            for (int i = 0; i < resultsCount; i++)
            {
                debugItems.Add(new ResultDebugItem(subjectId, description, resultTimes[resultsCount - i - 1]));
            }
            List<HHDResult> hhdResults = debugItems.Select(result => result.DataModel as HHDResult).ToList();
            HHDResultRepository.Instance.SaveBunch(hhdResults);
            foreach (HHDResult hhdResult in hhdResults)
            {
                //Muscle Group Option
                HHDMuscleGroupOption muscleGroupOption
                    = muscleGroupOptions[RandomItemGenerator.Generator.Next(0, muscleGroupOptions.Count)];
                int muscleGroupUsedId = MuscleGroupUsedDebugItem.GenerateMuscleGroupUsed(muscleGroupOption);

                //Setting Option
                HHDSettingOption settingOption
                    = settingOptions[RandomItemGenerator.Generator.Next(1, settingOptions.Count)];
                int settingUsedId = SettingUsedDebugItem.GenerateSettingUsed(settingOption);

                hhdResult.HHDMuscleGroupOptionId = muscleGroupOption.Id;
                hhdResult.HHDMuscleGroupUsedId = muscleGroupUsedId;
                hhdResult.HHDSettingOptionId = settingOption.Id;
                hhdResult.HHDSettingUsedId = settingUsedId;

                // Each result gets its own simulator, run with the chosen setting option, so every
                // result has its own simulated figures and force points.
                TrialRunSimulatorViewModel trialRunSimulator = new TrialRunSimulatorViewModel();
                trialRunSimulator.SimulateTrial(settingOption);
                hhdResult.AverageForcePounds = trialRunSimulator.AverageForcePounds;
                hhdResult.PeakForcePounds = trialRunSimulator.PeakForcePounds;
                hhdResult.PeakForceTime = trialRunSimulator.PeakForceTime;
                hhdResult.DurationSeconds = trialRunSimulator.ActualDuration;
                hhdResult.EndForcePounds = trialRunSimulator.EndForcePounds;
                hhdResult.AverageForcePoundsPeakToEnd = trialRunSimulator.AverageForcePoundsPeakToEnd;
                hhdResult.PercentDecreasePeakToEnd = trialRunSimulator.PercentDecreasePeakToEnd;
                // The result is saved a second time so that the option links and simulated figures
                // filled in above are stored.
                HHDResultRepository.Instance.Save(hhdResult);
                foreach (HHDTimeForcePoint hhdTimeForcePoint in trialRunSimulator.DataPoints)
                {
                    // Each simulated point is linked to its result through the result's Id before
                    // the points are saved as a batch.
                    hhdTimeForcePoint.HHDResultId = hhdResult.Id;
                }
                HHDTimeForcePointRepository.Instance.SaveBunch(trialRunSimulator.DataPoints);
            }
        }

        #endregion
    }
}
