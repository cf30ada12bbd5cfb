using LorsaLio.Controls;

namespace HHDApp.SelectionHelpers
{
    /// <summary>
    /// Picker entry for the arrow function. A placeholder item stands for "nothing chosen" and is
    /// equal to any other placeholder.
    /// </summary>
    public class ArrowFunctionPickerItem : PickerItemBase
    {
        public ArrowFunctionPickerItem(bool isListPlaceholder, ArrowFunctionEnum arrowFunction)
            : base(isListPlaceholder)
        {
            ArrowFunction = arrowFunction;
        }

        public ArrowFunctionEnum ArrowFunction { get; }

        public override string ToString()
        {
            return ArrowFunctionEnumHelper.GetHumanReadableStringForArrowFunction(ArrowFunction);
        }

        public override bool Equals(object obj)
        {
            if (obj is ArrowFunctionPickerItem item)
            {
                // A placeholder only equals another placeholder, in either order; otherwise the
                // enum values are compared.
                return IsListPlaceholder ? item.IsListPlaceholder : !item.IsListPlaceholder && ArrowFunction == item.ArrowFunction;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Placeholders all hash to -1, in line with all of them being equal.
            return IsListPlaceholder ? -1 : (int)ArrowFunction;
        }
    }
}
