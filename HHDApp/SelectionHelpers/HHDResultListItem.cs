/*
 * Wraps one stored result with display strings for its modified time, muscle group and setting,
 * each computed once in the constructor by converting the Unix timestamp and looking up names by
 * Id in two repositories.
 */
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using LorsaLio.Data;

namespace HHDApp.SelectionHelpers
{
    public class HHDResultListItem
    {
        public HHDResultListItem(HHDResult result)
        {
            Result = result;
            DateString = result.Modified.ConvertFromUnixTimestamp().ToString();
            MuscleString = HHDMuscleGroupUsedRepository.Instance.GetById(result.HHDMuscleGroupUsedId).Name;
            SettingString = HHDSettingUsedRepository.Instance.GetById(result.HHDSettingUsedId).Name;
        }

        public HHDResult Result { get; }

        public string DateString { get; }
        public string MuscleString { get; }
        public string SettingString { get; }
    }
}
