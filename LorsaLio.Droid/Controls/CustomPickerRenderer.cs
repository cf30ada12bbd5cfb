/*
 * Tints the native picker field's underline with a CustomPicker's text colour, using a tint list
 * from API 21 and a colour filter before that, and turns off keyboard suggestions when a native
 * control is first set up.
 */
using LorsaLio.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;
using Android.Content.Res;
using Android.Text;
using Android.OS;
using Android.Content;

namespace LorsaLio.Droid.Controls
{
    public class CustomPickerRenderer : PickerRenderer
    {
        public CustomPickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Picker> e)
        {
            base.OnElementChanged(e);
            // Only a new native control gets this, so that suggestions do not appear on the
            // picker's text field.
            if (e.OldElement is null)
            {
                // Assigning InputType replaces the whole value, so only the no-suggestions flag
                // stays set.
                Control.InputType = Android.Text.InputTypes.TextFlagNoSuggestions;
            }

            // Tinting runs on every element change, so a reused control takes the new element's
            // colour; a plain Picker is left untinted.
            if (e.NewElement is LorsaLio.Controls.CustomPicker element)
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                    Control.BackgroundTintList = ColorStateList.ValueOf(element.TextColor.ToAndroid());
                else
                    Control.Background.SetColorFilter(element.TextColor.ToAndroid(), PorterDuff.Mode.SrcAtop);
            }
        }
    }
}
