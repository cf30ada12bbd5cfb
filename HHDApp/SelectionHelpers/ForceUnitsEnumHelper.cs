/*
 * Translates force units three ways: to and from the stored string through one dictionary, and to
 * a display label or a short unit symbol through switches. The picker items show the label, and
 * ForceUnitsUtility appends the symbol to converted force values. The reverse lookup scans the
 * dictionary's entries one by one.
 */
using System.Collections.Generic;
using System.Linq;

namespace HHDApp.SelectionHelpers
{
    /// <summary>
    /// Maps force units to the stored string and to labels. Kilopascals has no stored string, so
    /// GetDatabaseStringForForceUnits throws for it.
    /// </summary>
    public static class ForceUnitsEnumHelper
    {
        /// <summary>
        /// Each stored string is the enum member's name, and this one table serves both directions,
        /// so a unit added here becomes both storable and readable back.
        /// </summary>
        private static readonly Dictionary<ForceUnitsEnum, string> ForceUnitsDictionary = new Dictionary<ForceUnitsEnum, string>()
        {
            { ForceUnitsEnum.Pounds, "Pounds" },
            { ForceUnitsEnum.KilogramsForce, "KilogramsForce" },
            { ForceUnitsEnum.Newtons, "Newtons" },
            { ForceUnitsEnum.NotSelected, "NotSelected" }
        };

        public static string GetDatabaseStringForForceUnits(this ForceUnitsEnum forceUnits)
        {
            return ForceUnitsDictionary[forceUnits];
        }

        /// <summary>
        /// The string comparison is exact and case-sensitive, so "pounds" does not match "Pounds".
        /// </summary>
        public static ForceUnitsEnum GetForceUnitsForDatabaseString(string forceUnitsString)
        {
            // An unknown string gives default(ForceUnitsEnum).
            return ForceUnitsDictionary.FirstOrDefault(x => x.Value == forceUnitsString).Key;
        }

        public static string GetHumanReadableStringForForceUnits(ForceUnitsEnum forceUnits)
        {
            switch (forceUnits)
            {
                case ForceUnitsEnum.Pounds:
                    return "Pounds-Force";

                case ForceUnitsEnum.KilogramsForce:
                    return "Kilograms-Force";

                case ForceUnitsEnum.Newtons:
                    return "Newtons";

                case ForceUnitsEnum.Kilopascals:
                    return "Kilopascals";

                // NotSelected and any value without its own case get this label.
                default:
                    return "Not Selected";
            }
        }

        public static string GetAbbreviationForForceUnits(this ForceUnitsEnum forceUnits)
        {
            switch (forceUnits)
            {
                case ForceUnitsEnum.Pounds:
                    return "lbf";

                case ForceUnitsEnum.KilogramsForce:
                    return "kgf";

                case ForceUnitsEnum.Newtons:
                    return "N";

                case ForceUnitsEnum.Kilopascals:
                    return "kPa";

                // Unknown units get a phrase here rather than a symbol, so a labelled force shows
                // "Not Selected" after its number.
                default:
                    return "Not Selected";
            }
        }
    }
}
