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
            ArrrowFunction = arrowFunction;
        }

        public ArrowFunctionEnum ArrrowFunction { get; }

        public override string ToString()
        {
            return ArrowFunctionEnumHelper.GetHumanReadableStringForArrowFunction(ArrrowFunction);
        }

        public override bool Equals(object obj)
        {
            if (obj is ArrowFunctionPickerItem item)
            {
                // Only compared one way: a non-placeholder compares by value even against a
                // placeholder holding the same enum.
                return IsListPlaceholder ? item.IsListPlaceholder : ArrrowFunction == item.ArrrowFunction;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return (int)ArrrowFunction;
        }
    }
}
