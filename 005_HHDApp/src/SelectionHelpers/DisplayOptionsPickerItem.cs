using LorsaLio.Controls;

namespace HHDApp.SelectionHelpers
{
    /// <summary>
    /// Picker entry for a display option. Any two placeholders compare equal.
    /// </summary>
    public class DisplayOptionsPickerItem : PickerItemBase
    {
        public DisplayOptionsPickerItem(bool isListPlaceholder, DisplayOptionsEnum displayOption)
            : base(isListPlaceholder)
        {
            DisplayOption = displayOption;
        }

        public DisplayOptionsEnum DisplayOption { get; }

        public override string ToString()
        {
            return DisplayOptionsEnumHelper.GetHumanReadableStringForDisplayOption(DisplayOption);
        }

        public override bool Equals(object obj)
        {
            if (obj is DisplayOptionsPickerItem item)
            {
                // The placeholder check is on this item only, so equality can differ with argument
                // order.
                return IsListPlaceholder ? item.IsListPlaceholder : DisplayOption == item.DisplayOption;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return (int)DisplayOption;
        }
    }
}
