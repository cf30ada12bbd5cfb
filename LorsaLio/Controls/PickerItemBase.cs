using Xamarin.Forms;

namespace LorsaLio.Controls
{
    /// <summary>
    /// Used for implementing "Choose ..." placeholder when required in a 
    /// picker item data source.
    /// </summary>
    public abstract class PickerItemBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PickerItemBase"/> class.
        /// </summary>
        /// <param name="isListPlaceholder">
        /// If set to <c>true</c>, indicates that this placeholder will be appearing
        /// in the picker list; if <c>false</c> it indicates that it will be displayed
        /// in the picker when an item isn't selected.
        /// </param>
        protected PickerItemBase(bool isListPlaceholder)
        {
            IsListPlaceholder = isListPlaceholder;
        }

        /// <summary>
        /// Indicates that the placeholder will be appearing in the picker list.
        /// </summary>
        /// <value><c>true</c> if is list placeholder; otherwise, <c>false</c>.</value>
        public bool IsListPlaceholder { get; }

        /// <summary>
        /// Allows the placeholder text to have a different color when shown
        /// in the picker list: gray in the list, black otherwise.
        /// </summary>
        /// <value>The color of the text.</value>
        public Color TextColor
        {
            get
            {
                // Gray inside the dropdown list, black when shown as the picker's selected text.
                return IsListPlaceholder ? Color.Gray : Color.Black;
            }
         }
    }
}
