/*
 * A test-setting picker entry that is either the "Show All" placeholder or wraps one
 * HHDSettingOption. It mirrors the muscle-group item in its text, equality and hash rules.
 */
using LorsaLio.Controls;

using HHDApp.Database.Models;

namespace HHDApp.SelectionHelpers
{
    public class TestSettingPickerItem : PickerItemBase
    {
        public TestSettingPickerItem(bool isShowAll, HHDSettingOption setting = null) : base(isShowAll) { Setting = setting; }

        public HHDSettingOption Setting { get; }

        public override string ToString()
        {
            if (IsListPlaceholder)
            {
                return "Show All";
            }
            else
            {
                return Setting.Name;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is TestSettingPickerItem item)
            {
                // When this item is the placeholder, it equals only another placeholder.
                if (IsListPlaceholder)
                {
                    return item.IsListPlaceholder;
                }
                
                return Setting == item.Setting;
            }

            return false;
        }

        /// <summary>
        /// All placeholders share -1. Other items hash by the setting's Id.
        /// </summary>
        public override int GetHashCode() => IsListPlaceholder ? -1 : Setting.Id;
    }
}
