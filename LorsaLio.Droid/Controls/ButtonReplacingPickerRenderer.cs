/*
 * Stops Android from showing this button's text in all capitals.
 */
using Android.Content;
using LorsaLio.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace LorsaLio.Droid.Controls
{
    public class ButtonReplacingPickerRenderer : ButtonRenderer
    {
        public ButtonReplacingPickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            // OldElement is null only on the first attach, so the setting is applied once when the
            // native button is created.
            if (e.OldElement is null)
            {
                Control.SetAllCaps(false);
            }
        }

    }
}
