using LorsaLio.Controls;

namespace HHDApp.SelectionHelpers
{
    /// <summary>
    /// Picker entry for the button orientation. All placeholders count as equal to each other.
    /// </summary>
    public class ButtonOrientationPickerItem : PickerItemBase
    {
        public ButtonOrientationPickerItem(bool isListPlaceholder, ButtonOrientationEnum buttonOrientation)
            : base(isListPlaceholder)
        {
            ButtonOrientation = buttonOrientation;
        }

        public ButtonOrientationEnum ButtonOrientation { get; }

        public override string ToString()
        {
            return ButtonOrientationEnumHelper.GetHumanReadableStringForButtonOrientation(ButtonOrientation);
        }

        public override bool Equals(object obj)
        {
            if (obj is ButtonOrientationPickerItem item)
            {
                // A placeholder only equals another placeholder, in either order; otherwise the
                // orientation values are compared.
                return IsListPlaceholder ? item.IsListPlaceholder : !item.IsListPlaceholder && ButtonOrientation == item.ButtonOrientation;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Placeholders all hash to -1, in line with all of them being equal.
            return IsListPlaceholder ? -1 : (int)ButtonOrientation;
        }
    }
}
