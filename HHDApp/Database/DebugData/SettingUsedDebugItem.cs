/*
 * Builds an HHDSettingUsed record from a setting option and saves it. It returns what the
 * repository's Save returns, which ResultDebugItem stores as a result's HHDSettingUsedId.
 */
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;

namespace HHDApp.Database.DebugData
{
    public class SettingUsedDebugItem : DebugItemBase
    {
        private SettingUsedDebugItem(HHDSettingOption settingOption)
        {
            DataModel = HHDSettingUsed.CreateUsedForOption(settingOption);
        }

        #region Public Methods
        public static int GenerateSettingUsed(HHDSettingOption settingOption)
        {
            SettingUsedDebugItem settingUsedDebugItem = new SettingUsedDebugItem(settingOption);

            return HHDSettingUsedRepository.Instance.Save(settingUsedDebugItem.DataModel as HHDSettingUsed);
        }
        #endregion
    }
}
