/*
 * A picker entry for one start type, or the list placeholder; every placeholder equals every other
 * placeholder, and other entries are equal when their start types match.
 */
using LorsaLio.Controls;

namespace HHDApp.SelectionHelpers
{
    public class StartTypePickerItem : PickerItemBase
    {
        public StartTypePickerItem(bool isListPlaceholder, StartTypeEnum startType) : base(isListPlaceholder) { StartType = startType; }

        public StartTypeEnum StartType { get; }

        public override string ToString() => StartTypeEnumHelper.GetHumanReadableStringForStartType(StartType);

        public override bool Equals(object obj)
        {
            if (obj is StartTypePickerItem item)
            {
                if (IsListPlaceholder)
                {
                    return item.IsListPlaceholder;
                }

                return !item.IsListPlaceholder && StartType == item.StartType;
            }

            return false;
        }

        /// <summary>
        /// Matches Equals: every placeholder hashes to -1, and every other entry hashes to its
        /// start type's integer value.
        /// </summary>
        public override int GetHashCode() => IsListPlaceholder ? -1 : (int)StartType;
    }
}
