using LorsaLio.Controls;

namespace HHDApp.SelectionHelpers
{
    /// <summary>
    /// Picker entry for force units. Any two placeholders are equal to each other.
    /// </summary>
    public class ForceUnitsPickerItem : PickerItemBase
    {
        public ForceUnitsPickerItem(bool isListPlaceholder, ForceUnitsEnum forceUnits)
            : base(isListPlaceholder)
        {
            ForceUnits = forceUnits;
        }

        public ForceUnitsEnum ForceUnits { get; }

        public override string ToString()
        {
            return ForceUnitsEnumHelper.GetHumanReadableStringForForceUnits(ForceUnits);
        }

        public override bool Equals(object obj)
        {
            if (obj is ForceUnitsPickerItem item)
            {
                // For a non-placeholder, only the unit is compared, and never equal to a
                // placeholder.
                return IsListPlaceholder ? item.IsListPlaceholder : !item.IsListPlaceholder && ForceUnits == item.ForceUnits;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Placeholders all hash to -1, in line with all of them being equal.
            return IsListPlaceholder ? -1 : (int)ForceUnits;
        }
    }
}
