/*
 * Converts forces between pounds, the unit handed to the database, and three other display units,
 * with rounding that depends on the unit. GetRoundedForceInUnits goes from pounds to display
 * units, and GetForceInPoundsForDatabase goes back. RoundForceInPoundsForUnitsChange combines
 * both, so a pound value lands on a whole number of the chosen units. Null input and unlisted
 * units give null.
 */
using System;

namespace HHDApp.SelectionHelpers
{
    public static class ForceUnitsUtility
    {
        public const double LbsToKg = 0.453592;
        public const double LbsToNewtons = 4.44822162825;
        public const double LbsToKilopascals = 45.865;

        /// <summary>
        /// Pounds and kilograms-force keep one decimal, newtons and kilopascals none; for example
        /// 10 lb gives 10, 4.5 kgf and 44 N. Math.Round rounds halves to even by default.
        /// </summary>
        public static double? GetRoundedForceInUnits(this double? forceInPounds, ForceUnitsEnum forceUnits)
        {
            if (!forceInPounds.HasValue)
            {
                return null;
            }

            switch (forceUnits)
            {
                case ForceUnitsEnum.Pounds:
                    return Math.Round(forceInPounds.Value, 1);

                case ForceUnitsEnum.KilogramsForce:
                    return Math.Round(forceInPounds.Value * LbsToKg, 1);

                case ForceUnitsEnum.Newtons:
                    return Math.Round(forceInPounds.Value * LbsToNewtons, 0);

                case ForceUnitsEnum.Kilopascals:
                    return Math.Round(forceInPounds.Value * LbsToKilopascals, 0);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Pounds pass through unrounded; other units are divided by the same factors and kept to
        /// four decimals, for example 44 N becomes 9.8916 lb.
        /// </summary>
        public static double? GetForceInPoundsForDatabase(double? forceInUnits, ForceUnitsEnum forceUnits)
        {
            if (!forceInUnits.HasValue)
            {
                return null;
            }

            switch (forceUnits)
            {
                case ForceUnitsEnum.Pounds:
                    return forceInUnits.Value;

                case ForceUnitsEnum.KilogramsForce:
                    return Math.Round(forceInUnits.Value / LbsToKg, 4);

                case ForceUnitsEnum.Newtons:
                    return Math.Round(forceInUnits.Value / LbsToNewtons, 4);

                case ForceUnitsEnum.Kilopascals:
                    return Math.Round(forceInUnits.Value / LbsToKilopascals, 4);

                default:
                    return null;
            }
        }

        public static double? RoundForceInPoundsForUnitsChange(double? forceInPounds, ForceUnitsEnum forceUnits)
        {
            // This function is used when the display units are changed.

            if (!forceInPounds.HasValue)
            {
                return null;
            }

            // An unlisted unit leaves this at 0, and GetForceInPoundsForDatabase then returns null
            // for it.
            double roundedFinalForce = 0;

            switch (forceUnits)
            {
                case ForceUnitsEnum.Pounds:
                    roundedFinalForce = Math.Round(forceInPounds.Value, 0);
                    break;

                case ForceUnitsEnum.KilogramsForce:
                    roundedFinalForce = Math.Round(forceInPounds.Value * LbsToKg, 0);
                    break;

                case ForceUnitsEnum.Newtons:
                    roundedFinalForce = Math.Round(forceInPounds.Value * LbsToNewtons, 0);
                    break;

                case ForceUnitsEnum.Kilopascals:
                    roundedFinalForce = Math.Round(forceInPounds.Value * LbsToKilopascals, 0);
                    break;
            }

            // For example, 10 lb in kilograms-force is 4.53592, rounded to 5, and returned as
            // 11.0231 lb.
            return GetForceInPoundsForDatabase(roundedFinalForce, forceUnits);
        }

        public static string GetForceStringWithLabel(this double forcePounds, ForceUnitsEnum forceUnits)
        {
            // The double is lifted to double?; for an unlisted unit the null result's ToString is
            // an empty string, leaving only a space and the abbreviation. Number formatting
            // follows the current culture.
            return GetRoundedForceInUnits(forcePounds, forceUnits).ToString() + " " + ForceUnitsEnumHelper.GetAbbreviationForForceUnits(forceUnits);
        }
    }
}
