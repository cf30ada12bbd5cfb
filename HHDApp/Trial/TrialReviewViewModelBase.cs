/*
 * Adds a trial's date and time, and splits peak and average force into kilopascal and
 * non-kilopascal pairs so a view can bind each unit's column. In each pair exactly one property
 * has a value, chosen by UsesKilopascals, and the other is null.
 */
using System;

namespace HHDApp.Trial
{
    /// <summary>
    /// Base used to display an completed trial.  Used both when
    /// viewing a newly created trial and when viewing a historical
    /// trial.
    /// </summary>
    public abstract class TrialReviewViewModelBase : TrialBaseViewModel
    {
        #region Public Instance Properties

        private DateTime dateAndTime;
        public DateTime DateAndTime
        {
            get => dateAndTime;
            set => SetProperty(ref dateAndTime, value);
        }

        /// <summary>
        /// The "g" format gives the current culture's short date followed by the short time.
        /// </summary>
        public string DateTimeString => DateAndTime.ToString("g");

        /// <summary>
        /// Equals PeakForceInUnits when the trial is not in kilopascals. For a kilopascal trial
        /// this is null and PeakForceKpa carries the value.
        /// </summary>
        public double? PeakForceNonKpa
        {
            get
            {
                if (UsesKilopascals == false)
                {
                    return PeakForceInUnits;
                }
                else
                {
                    return null;
                }
            }
        }

        public double? AverageForceNonKpa
        {
            get
            {
                if (UsesKilopascals == false)
                {
                    return AverageForceInUnits;
                }
                else
                {
                    return null;
                }
            }
        }

        public double? PeakForceKpa
        {
            get
            {
                if (UsesKilopascals == true)
                {
                    return PeakForceInUnits;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Mirror of AverageForceNonKpa: holds the average in units only when UsesKilopascals is
        /// true, and is null otherwise.
        /// </summary>
        public double? AverageForceKpa
        {
            get
            {
                if (UsesKilopascals == true)
                {
                    return AverageForceInUnits;
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion Public Instance Properties
    }
}
