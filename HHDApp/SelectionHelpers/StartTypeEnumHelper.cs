/*
 * Maps StartTypeEnum values to the strings stored in the database and back, and to display labels.
 * The database direction uses one three-entry dictionary for both lookups.
 */
using System.Collections.Generic;
using System.Linq;

namespace HHDApp.SelectionHelpers
{
    public static class StartTypeEnumHelper
    {
        private static readonly Dictionary<StartTypeEnum, string> StartTypeDictionary = new Dictionary<StartTypeEnum, string>()
                                                                                      {
                                                                                          {
                                                                                              StartTypeEnum.ForceThreshold, "ForceThreshold"
                                                                                          },
                                                                                          {
                                                                                              StartTypeEnum.TimeDelay, "TimeDelay"
                                                                                          },
                                                                                          {
                                                                                              StartTypeEnum.NotSelected, "NotSelected"
                                                                                          }
                                                                                      };

        /// <summary>
        /// Indexing the dictionary throws KeyNotFoundException for any enum value outside its three
        /// keys.
        /// </summary>
        public static string GetDatabaseStringForStartType(StartTypeEnum startType) => StartTypeDictionary[startType];
        /// <summary>
        /// A reverse scan over the values. An unknown or null string matches nothing, so
        /// FirstOrDefault returns the default pair and its Key is the enum's zero value.
        /// </summary>
        public static StartTypeEnum GetStartTypeForDatabaseString(this string startTypeString) => StartTypeDictionary.FirstOrDefault(x => x.Value == startTypeString).Key;

        /// <summary>
        /// Any value other than the two named cases, NotSelected included, shows "Not Selected".
        /// </summary>
        public static string GetHumanReadableStringForStartType(StartTypeEnum startType)
        {
            switch (startType)
            {
                case StartTypeEnum.ForceThreshold:
                    return "Force Threshold";
                case StartTypeEnum.TimeDelay:
                    return "Time Delay";
                default:
                    return "Not Selected";
            }
        }
    }
}
