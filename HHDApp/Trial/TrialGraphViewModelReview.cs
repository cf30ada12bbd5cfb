/*
 * Plots a completed trial in one pass. Each stored point is converted to the display unit, points
 * whose conversion returns null are skipped, and the graph is redrawn once at the end.
 */
using HHDApp.Database.Models;
using HHDApp.SelectionHelpers;
using System.Collections.Generic;
using OxyPlot;

namespace HHDApp.Trial
{
    public class TrialGraphViewModelReview : TrialGraphViewModelBase
    {
        #region Constructors

        public TrialGraphViewModelReview(List<HHDTimeForcePoint> timeForcePoints, double durationSeconds, bool usesKilopascals) : base(durationSeconds, usesKilopascals)
        {
            PopulateDataPoints(timeForcePoints);
        }

        #endregion

        #region Functions

        private void PopulateDataPoints(List<HHDTimeForcePoint> timeForcePoints)
        {
            // clear out any previous data
            GraphDataPoints.Clear();

            foreach (HHDTimeForcePoint curTimeForcePoint in timeForcePoints)
            {
                // The null check below relies on this conversion returning null for a force it
                // cannot express in the chosen unit.
                double? curForceForUnits = ((double?)curTimeForcePoint.ForcePounds).GetRoundedForceInUnits(ForceUnits);

                // only add if its a valid force in the chosen units
                if (curForceForUnits != null)
                {
                    DataPoint newDataPoint = new DataPoint(curTimeForcePoint.ElapsedTimeSeconds, (double)curForceForUnits);
                    GraphDataPoints.Add(newDataPoint);
                }
            }

            // this will refresh what's shown on the graph
            Plot.InvalidatePlot(true);
        }

        #endregion
    }
}
