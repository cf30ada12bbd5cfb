/*
 * Plots a trial live, keeping only every Nth incoming sample so the plotted point count stays near
 * 1800 for the full test length. The graph redraws each time a kept sample is added.
 */
using HHDApp.Database.Models;
using HHDApp.SelectionHelpers;
using OxyPlot;
using System;

namespace HHDApp.Trial
{
    public class TrialGraphViewModelRunning : TrialGraphViewModelBase
    {
        #region Constructors

        public TrialGraphViewModelRunning(double testDuration, bool usesKilopascals) : base (testDuration, usesKilopascals)
        {
            this.liveSeriesIndex = 0;

            // The test duration times 40 samples/s gives the expected sample count; dividing by
            // 1800 gives the thinning step. For 90 s, 3600/1800 = 2. For 20 s, round(0.44) = 0,
            // which is raised to 1 below.
            this.displayEveryValue = (int)Math.Round(testDuration * 40d / 1800d);
            if (this.displayEveryValue == 0)
            {
                displayEveryValue = 1;
            }
        }

        #endregion

        #region Member Fields

        int liveSeriesIndex;
        int displayEveryValue;

        #endregion

        #region Functions

        public void UpdateGraph(HHDTimeForcePoint curDataPoint)
        {
            // The counter is incremented before the check, so with a step of 2 the 2nd, 4th and
            // 6th samples are plotted.
            liveSeriesIndex++;

            if (liveSeriesIndex % displayEveryValue != 0)
            {
                return;
            }

            double? curForceForUnits = ((double?)curDataPoint.ForcePounds).GetRoundedForceInUnits(ForceUnits);
            if (curForceForUnits != null)
            {
                DataPoint newDataPoint = new DataPoint(curDataPoint.ElapsedTimeSeconds, (double)curForceForUnits);
                GraphDataPoints.Add(newDataPoint);
            }

            // tbis will refresh what's shown on the graph (ned to do everytime we add a segment)
            Plot.InvalidatePlot(true);
        }

        /// <summary>
        /// liveSeriesIndex is not reset here, so thinning continues from its current count after a
        /// clear.
        /// </summary>
        public void ClearGraph()
        {
            GraphDataPoints.Clear();

            // this will refresh what's shown on the graph
            Plot.InvalidatePlot(true);
        }

        #endregion
    }
}
