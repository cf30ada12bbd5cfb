/*
 * Defines the SQLite rows for test settings: an abstract base holds the shared columns,
 * HHDSettingOption is an editable setting that can be rounded and compared, and HHDSettingUsed is
 * a snapshot of an option. Yes/no columns are stored as ints and read through BoolForInt. Equals
 * on an option compares only the values that decide how a test runs, and GetHashCode hashes a
 * subset of them. CreateUsedForOption copies an option's test columns into a new used row, records
 * the option's Id, and stamps Modified with the current Unix time.
 */
using HHDApp.SelectionHelpers;
using LorsaLio.Data;
using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;


namespace HHDApp.Database.Models
{
    /// <summary>
    /// HHDSetting Base (Abstract) class, common properties of setting options
    /// and used settings.
    /// </summary>
    public abstract class HHDSettingBase : IDataModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Nullable, so the lifted comparison in Equals treats null and null as equal, while null
        /// and any number differ.
        /// </summary>
        public int? SettingNumber { get; set; }

        /// <summary>
        /// When this reads as true, RoundForcesForUnits replaces both force values with the class
        /// defaults before rounding them.
        /// </summary>
        public int IsDefault { get; set; }

        public string Name { get; set; }

        public string Abbreviation { get; set; }

        /// <summary>
        /// Kept as the database string; Equals and GetHashCode turn it into StartTypeEnum through
        /// StartTypeEnumHelper, so the comparison is made on the enum value.
        /// </summary>
        public string StartType { get; set; }

        public double? StartForcePounds { get; set; }

        public double? StartTimeDelaySeconds { get; set; }

        public int UsesStopForceThreshold { get; set; }

        public double? StopForceThresholdPounds { get; set; }

        public int UsesMetronome { get; set; }

        public double? MetronomeCadenceBpm { get; set; }

        public int UsesKilopascals { get; set; }

        public double? TestDuration { get; set; }

        public int AutoClear { get; set; }

        public int UsesDynamometerButtons { get; set; }

        /// <summary>
        /// Number of seconds since 1970
        /// </summary>
        public int Modified { get; set; }
    }

    /// <summary>
    /// HHDSettings class, represents a HHDSettings as written to/read from the database.
    /// </summary>
    public class HHDSettingOption : HHDSettingBase
    {
        /// <summary>
        /// RoundForcesForUnits writes these into StartForcePounds and StopForceThresholdPounds when
        /// the setting is a default one.
        /// </summary>
        public const double StartForcePoundsDefaultValue = 5;
        public const double StopForceThresholdPoundsDefaultValue = 0;
        public const double CadenceDefaultValue = 60;

        public string DisplayOne { get; set; }

        public string DisplayTwo { get; set; }

        public string DisplayThree { get; set; }

        public string ButtonOrientation { get; set; }

        public int SoundEnabled { get; set; }

        public int PeakOnly { get; set; }

        public string ArrowFunction { get; set; }

        /// <summary>
        /// A default setting first gets 5 lb as its start force and 0 lb as its stop threshold, and
        /// both values are then rounded for the given units. The reset has to come first, or it
        /// would overwrite the rounded values. Non-default settings keep their own values and are
        /// only rounded.
        /// </summary>
        public void RoundForcesForUnits(ForceUnitsEnum forceUnits)
        {
            if (IsDefault.BoolForInt())
            {
                StartForcePounds = StartForcePoundsDefaultValue;
                StopForceThresholdPounds = StopForceThresholdPoundsDefaultValue;
            }

            StartForcePounds = ForceUnitsUtility.RoundForceInPoundsForUnitsChange(StartForcePounds, forceUnits);
            StopForceThresholdPounds = ForceUnitsUtility.RoundForceInPoundsForUnitsChange(StopForceThresholdPounds, forceUnits);
        }

        /// <summary>
        /// Compares the values that define how a test with this setting is run.
        /// </summary>
        public override bool Equals(object obj)
        {
            var setting = obj as HHDSettingOption;

            if (setting == null ||
                SettingNumber != setting.SettingNumber)
            {
                return false;
            }

            // A fixed en-US culture keeps the upper-casing the same on every device whatever its
            // current culture, so names that differ only in case compare as equal.
            var culture = new CultureInfo("en-US", false);
            if (Name.ToUpper(culture) != setting.Name.ToUpper(culture))
            {
                return false;
            }

            if (Abbreviation.ToUpper(culture) != setting.Abbreviation.ToUpper(culture))
            {
                return false;
            }

            var startType = StartTypeEnumHelper.GetStartTypeForDatabaseString(StartType);
            var otherStartType = StartTypeEnumHelper.GetStartTypeForDatabaseString(setting.StartType);
            if (startType != otherStartType)
            {
                return false;
            }

            // Only the start values that apply to the chosen type are compared. ForceThreshold
            // checks the start force and AutoClear, TimeDelay checks the delay and
            // UsesDynamometerButtons, and any other start type checks neither.
            switch (startType)
            {
                case StartTypeEnum.ForceThreshold:
                    if (!AreNullableDoublesEqual(StartForcePounds, setting.StartForcePounds))
                    {
                        return false;
                    }

                    if (AutoClear != setting.AutoClear)
                    {
                        return false;
                    }
                    break;
                case StartTypeEnum.TimeDelay:
                    if (!AreNullableDoublesEqual(StartTimeDelaySeconds, setting.StartTimeDelaySeconds))
                    {
                        return false;
                    }

                    if (UsesDynamometerButtons != setting.UsesDynamometerButtons)
                    {
                        return false;
                    }
                    break;
            }

            if (UsesStopForceThreshold != setting.UsesStopForceThreshold)
            {
                return false;
            }

            // StopForceThresholdPounds is only compared when UsesStopForceThreshold is true
            if (UsesStopForceThreshold.BoolForInt() && !AreNullableDoublesEqual(StopForceThresholdPounds, setting.StopForceThresholdPounds))
            {
                return false;
            }

            if (UsesMetronome != setting.UsesMetronome)
            {
                return false;
            }

            if (UsesKilopascals != setting.UsesKilopascals)
            {
                return false;
            }

            // The duration uses the same tolerance as the forces, so two missing durations count
            // as equal.
            if (!AreNullableDoublesEqual(TestDuration, setting.TestDuration))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only values that Equals always compares, and in the same form (names in upper case, the
        /// start type as its enum), so settings that are equal hash alike; forces and times are
        /// compared with an allowance and are left out.
        /// </summary>
        public override int GetHashCode()
        {
            var culture = new CultureInfo("en-US", false);
            var hashCode = 1352227290;
            hashCode = hashCode * -1521134295 + SettingNumber.GetHashCode();
            // A null name passes null to the default comparer, which hashes it as 0 instead of
            // throwing.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name?.ToUpper(culture));
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Abbreviation?.ToUpper(culture));
            hashCode = hashCode * -1521134295 + StartTypeEnumHelper.GetStartTypeForDatabaseString(StartType).GetHashCode();
            hashCode = hashCode * -1521134295 + UsesStopForceThreshold.GetHashCode();
            hashCode = hashCode * -1521134295 + UsesMetronome.GetHashCode();
            hashCode = hashCode * -1521134295 + UsesKilopascals.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// When both values are present, they are equal if they differ by less than 1e-9. For
        /// example, 5.0 and 5.0000000001 differ by 1e-10 and are equal, while 5.0 and 5.00001 are
        /// not. Otherwise the result is true only when both are null.
        /// </summary>
        static bool AreNullableDoublesEqual(double? value1, double? value2)
        {
            if (value1.HasValue && value2.HasValue)
            {
                const double differenceAllowance = .000000001; // doubles only have 15-16 digits of precision - this is below that but still too precise for any tests we have

                return Math.Abs(value1.Value - value2.Value) < differenceAllowance;
            }

            return value1.HasValue == value2.HasValue;
        }
    }

    /// <summary>
    /// HHDSettings class, represents a HHDSettings as written to/read from the database.
    /// </summary>
    public class HHDSettingUsed : HHDSettingBase
    {
        /// <summary>
        /// Links this snapshot back to the Id of the option it was taken from.
        /// </summary>
        public int HHDSettingOptionId { get; set; }

        /// <summary>
        /// Copies the base test columns but leaves out the option-only display fields (DisplayOne
        /// through ArrowFunction) and IsDefault. Id keeps its default value, so the snapshot is a
        /// separate new row rather than a copy of the option row.
        /// </summary>
        public static HHDSettingUsed CreateUsedForOption(HHDSettingOption option)
        {
            var settingUsed = new HHDSettingUsed
            {
                HHDSettingOptionId = option.Id,
                SettingNumber = option.SettingNumber,
                Name = option.Name,
                Abbreviation = option.Abbreviation,
                StartType = option.StartType,
                StartForcePounds = option.StartForcePounds,
                StartTimeDelaySeconds = option.StartTimeDelaySeconds,
                UsesStopForceThreshold = option.UsesStopForceThreshold,
                StopForceThresholdPounds = option.StopForceThresholdPounds,
                UsesMetronome = option.UsesMetronome,
                MetronomeCadenceBpm = option.MetronomeCadenceBpm,
                UsesKilopascals = option.UsesKilopascals,
                TestDuration = option.TestDuration,
                AutoClear = option.AutoClear,
                UsesDynamometerButtons = option.UsesDynamometerButtons,
                Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now)
            };
            return settingUsed;
        }
    }
}
