/*
 * Translates arrow-function choices among the enum, the string kept in the database, a boolean bit
 * and a display label. Two dictionaries hold the enum-to-string and enum-to-bool pairs. Forward
 * lookups index them directly, and reverse lookups scan their values. The string and bit
 * conversions chain one reverse lookup into one forward lookup, passing through the enum.
 */
using System.Collections.Generic;
using System.Linq;

namespace HHDApp.SelectionHelpers
{
    public class ArrowFunctionEnumHelper
    {
        /// <summary>
        /// Graph is false and Scroll is true; each bit occurs once, so the reverse scan finds a key
        /// for either bool.
        /// </summary>
        private static readonly Dictionary<ArrowFunctionEnum, bool> BoolDictionary = new Dictionary<ArrowFunctionEnum, bool>()
        {
            { ArrowFunctionEnum.Graph, false },
            { ArrowFunctionEnum.Scroll, true }
        };

        private static readonly Dictionary<ArrowFunctionEnum, string> ArrowFunctionDictionary = new Dictionary<ArrowFunctionEnum, string>()
        {
            { ArrowFunctionEnum.Graph, "Graph" },
            { ArrowFunctionEnum.Scroll, "Scroll" }
        };

        public static string GetDatabaseStringForArrowFunction(ArrowFunctionEnum arrowFunction)
        {
            return ArrowFunctionDictionary[arrowFunction];
        }

        public static ArrowFunctionEnum GetArrowFunctionForDatabaseString(string arrowFunctionString)
        {
            // An unmatched string, null included, finds no pair, so FirstOrDefault yields a
            // default KeyValuePair and the result is the enum value 0 rather than an error.
            return ArrowFunctionDictionary.FirstOrDefault(x => x.Value == arrowFunctionString).Key;
        }

        public static string GetDatabaseStringForBit(bool arrowFunctionBit)
        {
            return GetDatabaseStringForArrowFunction(GetArrowFunctionForBit(arrowFunctionBit));
        }

        public static bool GetBitForDatabaseString(string arrowFunctionDatabaseString)
        {
            return GetBitForArrowFunction(GetArrowFunctionForDatabaseString(arrowFunctionDatabaseString));
        }

        public static ArrowFunctionEnum GetArrowFunctionForBit(bool arrowFunctionBool)
        {
            return BoolDictionary.FirstOrDefault(x => x.Value == arrowFunctionBool).Key;
        }

        public static bool GetBitForArrowFunction(ArrowFunctionEnum arrowFunction)
        {
            return BoolDictionary[arrowFunction];
        }

        public static string GetHumanReadableStringForArrowFunction(ArrowFunctionEnum arrowFunction)
        {
            switch (arrowFunction)
            {
                case ArrowFunctionEnum.Graph:
                    return "Graph";

                case ArrowFunctionEnum.Scroll:
                    return "Scroll";

                default:
                    return "Not Selected";
            }
        }
    }
}
