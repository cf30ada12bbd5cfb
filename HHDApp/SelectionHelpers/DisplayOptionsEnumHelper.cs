/*
 * Maps each display option to a database string, a byte and a label. Each member has its own
 * single-bit byte, from 0x01 up to 0x40, and the byte lookups handle exactly one option at a time.
 * Conversions between database string and byte go through the enum: a reverse scan of one
 * dictionary, then an index into the other. Forward lookups throw KeyNotFoundException for an enum
 * value missing from the dictionary.
 */
using System.Collections.Generic;
using System.Linq;

namespace HHDApp.SelectionHelpers
{
    public class DisplayOptionsEnumHelper
    {
        private static readonly Dictionary<DisplayOptionsEnum, string> DatabaseStringDictionary = new Dictionary<DisplayOptionsEnum, string>()
        {
            {  DisplayOptionsEnum.RealTime, "RealTime" },
            {  DisplayOptionsEnum.TotalTime, "TotalTime" },
            {  DisplayOptionsEnum.TimePeak, "TimePeak" },
            {  DisplayOptionsEnum.AverageForce, "AverageForce" },
            {  DisplayOptionsEnum.EndForce, "EndForce" },
            {  DisplayOptionsEnum.AveragePeakToEnd, "AveragePeakToEnd" },
            {  DisplayOptionsEnum.PercentDecreasePeakToEnd, "PercentDecreasePeakToEnd" }
        };

        /// <summary>
        /// Seven members take the seven low bits, 0x01 through 0x40, one bit each with no overlap.
        /// </summary>
        private static readonly Dictionary<DisplayOptionsEnum, byte> ByteDictionary = new Dictionary<DisplayOptionsEnum, byte>()
        {
            {  DisplayOptionsEnum.RealTime, 0x01 },
            {  DisplayOptionsEnum.TotalTime, 0x02 },
            {  DisplayOptionsEnum.TimePeak, 0x04 },
            {  DisplayOptionsEnum.AverageForce, 0x08 },
            {  DisplayOptionsEnum.EndForce, 0x10 },
            {  DisplayOptionsEnum.AveragePeakToEnd, 0x20 },
            {  DisplayOptionsEnum.PercentDecreasePeakToEnd, 0x40 }
        };

        public static string GetDatabaseStringForDisplayOption(DisplayOptionsEnum displayOption)
        {
            return DatabaseStringDictionary[displayOption];
        }

        public static DisplayOptionsEnum GetDisplayOptionForDatabaseString(string displayOptionString)
        {
            return DatabaseStringDictionary.FirstOrDefault(x => x.Value == displayOptionString).Key;
        }

        public static string GetDatabaseStringForByte(byte displayOptionByte)
        {
            return GetDatabaseStringForDisplayOption(GetDisplayOptionForByte(displayOptionByte));
        }

        public static byte GetByteForDatabaseString(string displayOptionString)
        {
            // An unknown string gives enum value 0 from the reverse scan, and the byte returned is
            // that value's byte, or KeyNotFoundException if value 0 is not a key.
            return GetByteForDisplayOption(GetDisplayOptionForDatabaseString(displayOptionString));
        }

        public static DisplayOptionsEnum GetDisplayOptionForByte(byte displayOptionByte)
        {
            // Only an exact match counts: 0x00, or a byte with two bits set such as 0x03, matches
            // nothing, and the default KeyValuePair gives enum value 0.
            return ByteDictionary.FirstOrDefault(x => x.Value == displayOptionByte).Key;
        }

        public static byte GetByteForDisplayOption(DisplayOptionsEnum displayOption)
        {
            return ByteDictionary[displayOption];
        }

        public static string GetHumanReadableStringForDisplayOption(DisplayOptionsEnum displayOption)
        {
            switch (displayOption)
            {
                case DisplayOptionsEnum.RealTime:
                    return "Real Time";

                case DisplayOptionsEnum.TotalTime:
                    return "Total Time";

                case DisplayOptionsEnum.TimePeak:
                    return "Time Peak";

                case DisplayOptionsEnum.AverageForce:
                    return "Average Force";

                case DisplayOptionsEnum.EndForce:
                    return "End Force";

                case DisplayOptionsEnum.AveragePeakToEnd:
                    return "Average Peak To End";

                case DisplayOptionsEnum.PercentDecreasePeakToEnd:
                    return "% Decrease Peak To End";

                // Unlisted values show as "Unknown" here instead of throwing.
                default:
                    return "Unknown";
            }
        }
    }
}
