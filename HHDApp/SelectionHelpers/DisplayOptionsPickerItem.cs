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
                // A placeholder only equals another placeholder, in either order; otherwise the
                // options are compared.
                return IsListPlaceholder ? item.IsListPlaceholder : !item.IsListPlaceholder && DisplayOption == item.DisplayOption;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Placeholders all hash to -1, in line with all of them being equal.
            return IsListPlaceholder ? -1 : (int)DisplayOption;
        }
    }
}
