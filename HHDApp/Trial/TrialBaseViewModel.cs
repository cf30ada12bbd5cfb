/*
 * Holds the results of one force trial and turns them into display text. Every force is stored in
 * pounds and converted only when it is formatted, using a unit chosen through UsesKilopascals:
 * kilopascals, or else the app-wide setting. Each numeric setter also raises change notifications
 * for the strings built from it, so bound labels refresh. IsTrialCompleted switches the shared
 * label and value between real-time and end force.
 */
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using HHDApp.SelectionHelpers;
using LorsaLio.AppStructure;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace HHDApp.Trial
{
    public abstract class TrialBaseViewModel : BaseViewModel
    {
        #region Constant Fields

        /// <summary>
        /// Samples arrive every 0.025 s, which is 40 per second; TestTotalTime uses it, so 200
        /// points give 5 s.
        /// </summary>
        protected const double DataIntervalSeconds = 0.025;

        #endregion

        #region Constructors

        protected TrialBaseViewModel()
        {
            // Running the setter with false loads forceUnits from the app setting; without it,
            // forceUnits would stay at the enum's default value.
            UsesKilopascals = false;
        }

        #endregion

        #region Member Fields

        /// <summary>
        /// These fields are all in pounds; the display unit is applied only in the string and
        /// InUnits properties.
        /// </summary>
        private double realTimeForcePounds;
        private double peakForcePounds;
        private double averageForcePounds;
        private double peakForceTime;
        private double endForcePounds;
        private double percentDecreasePeakToEnd;
        private double averageForcePoundsPeakToEnd;

        private bool isTrialCompleted;

        private List<HHDTimeForcePoint> dataPoints = new List<HHDTimeForcePoint>();

        private bool usesKilopascals;

        private ForceUnitsEnum forceUnits;

        #endregion

        #region Publically Used Properties

        public string ForceUnitsString => forceUnits.GetAbbreviationForForceUnits();

        /// <summary>
        /// forceUnits is fixed when this is set. A derived class sets true to force kilopascals;
        /// false re-reads the app setting at that moment.
        /// </summary>
        public bool UsesKilopascals
        {
            get => usesKilopascals;

            protected set
            {
                if (value)
                {
                    forceUnits = ForceUnitsEnum.Kilopascals;
                }
                else
                {
                    forceUnits = AppSettingRepository.Instance.ForceUnits;
                }

                usesKilopascals = value;
            }
        }

        public List<HHDTimeForcePoint> DataPoints
        {
            get => dataPoints;

            set => SetProperty(ref dataPoints, value, nameof(DataPoints));
        }

        /// <summary>
        /// Derived from the sample count, not from timestamps: the count times 0.025 s.
        /// </summary>
        public double TestTotalTime => DataPoints.Count * DataIntervalSeconds;

        public double RealTimeForcePounds
        {
            get => realTimeForcePounds;

            set
            {
                SetProperty(ref realTimeForcePounds, value, nameof(RealTimeForcePounds));
                // The combined string may show this value, so it is refreshed too.
                OnPropertyChanged(nameof(RealTimeOrEndForceString));
            }
        }

        public string RealTimeOrEndLabelString
        {
            get
            {
                if (IsTrialCompleted)
                {
                    return "End";
                }
                else
                {
                    return "Real Time";
                }
            }
        }

        public string RealTimeOrEndForceString
        {
            get
            {
                if (IsTrialCompleted)
                {
                    return EndForcePounds.GetForceStringWithLabel(forceUnits);
                }
                else
                {
                    return RealTimeForcePounds.GetForceStringWithLabel(forceUnits);
                }
            }
        }

        public double PeakForcePounds
        {
            get => peakForcePounds;

            set
            {
                SetProperty(ref peakForcePounds, value, nameof(PeakForcePounds));
                OnPropertyChanged(nameof(PeakForceString));
                OnPropertyChanged(nameof(PeakForceInUnits));
            }
        }

        public string PeakForceString => PeakForcePounds.GetForceStringWithLabel(forceUnits);

        /// <summary>
        /// The conversion extension works on nullable values, so the pounds value is lifted to
        /// double? first; the result may be null.
        /// </summary>
        public double? PeakForceInUnits => ((double?)PeakForcePounds).GetRoundedForceInUnits(forceUnits);

        public double AverageForcePounds
        {
            get => averageForcePounds;

            set
            {
                SetProperty(ref averageForcePounds, value, nameof(AverageForcePounds));
                OnPropertyChanged(nameof(AverageForceString));
                OnPropertyChanged(nameof(AverageForceInUnits));
            }
        }

        public string AverageForceString => AverageForcePounds.GetForceStringWithLabel(forceUnits);

        public double? AverageForceInUnits => ((double?)AverageForcePounds).GetRoundedForceInUnits(forceUnits);

        public double PeakForceTime
        {
            get => peakForceTime;

            set
            {
                SetProperty(ref peakForceTime, value, nameof(PeakForceTime));
                OnPropertyChanged(nameof(PeakForceTimeString));
                OnPropertyChanged(nameof(PeakForceTimeRounded));
            }
        }

        /// <summary>
        /// Rounded to one decimal and formatted with the current culture, so 2.46 gives "2.5 s".
        /// </summary>
        public string PeakForceTimeString => Math.Round(PeakForceTime, 1).ToString() + " s";

        public double PeakForceTimeRounded => Math.Round(PeakForceTime, 1);

        public double EndForcePounds
        {
            get => endForcePounds;

            set
            {
                SetProperty(ref endForcePounds, value, nameof(EndForcePounds));
                OnPropertyChanged(nameof(RealTimeOrEndForceString));
            }
        }

        public double AverageForcePoundsPeakToEnd
        {
            get => averageForcePoundsPeakToEnd;

            set
            {
                SetProperty(ref averageForcePoundsPeakToEnd, value, nameof(AverageForcePoundsPeakToEnd));
                OnPropertyChanged(nameof(AverageForcePeakToEndString));
            }
        }

        /// <summary>
        /// Reads the field directly; this is the same value the property returns.
        /// </summary>
        public string AverageForcePeakToEndString => averageForcePoundsPeakToEnd.GetForceStringWithLabel(forceUnits);

        public double PercentDecreasePeakToEnd
        {
            get => percentDecreasePeakToEnd;

            set
            {
                SetProperty(ref percentDecreasePeakToEnd, value, nameof(PercentDecreasePeakToEnd));
                OnPropertyChanged(nameof(PercentDecreasePeakToEndString));
            }
        }

        /// <summary>
        /// 12.34 gives "12.3%".
        /// </summary>
        public string PercentDecreasePeakToEndString => Math.Round(percentDecreasePeakToEnd, 1) + "%";

        public bool IsTrialCompleted
        {
            get => isTrialCompleted;

            // The label switches between "End" and "Real Time", and the force shown with it, so
            // both must be refreshed with the flag.
            set
            {
                SetProperty(ref isTrialCompleted, value, nameof(IsTrialCompleted));

                // this updates whether the Real or End label is being displayed
                OnPropertyChanged(nameof(RealTimeOrEndLabelString));
                OnPropertyChanged(nameof(RealTimeOrEndForceString));
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Returns "time,force" in the current units for one sample, with decimal points whatever
        /// the phone's language; an index past the end gives a lone comma.
        /// </summary>
        public string TimeForceStringForIndex(int timeIndex)
        {
            if (timeIndex < DataPoints.Count)
            {
                HHDTimeForcePoint curPoint = DataPoints[timeIndex];

                // Both numbers use the invariant culture, so the separator stays a comma. If the
                // conversion returns null, the ?. yields null and the text becomes "time," with no
                // force.
                return curPoint.ElapsedTimeSeconds.ToString(CultureInfo.InvariantCulture) + "," + ((double?)curPoint.ForcePounds).GetRoundedForceInUnits(forceUnits)?.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                // this will happen with slow download case where we need to blank last point that elapsed time and udpated, but before forces have updated
                return (",");
            }
        }

        #endregion
    }
}
