/*
 * A CustomButton preset to a white background and start horizontal alignment.
 */
using Xamarin.Forms;

namespace LorsaLio.Controls
{
    public class ButtonReplacingPicker : CustomButton
    {
        public ButtonReplacingPicker()
        {
            BackgroundColor = Color.White;
            HorizontalOptions = LayoutOptions.Start;
        }
    }
}
