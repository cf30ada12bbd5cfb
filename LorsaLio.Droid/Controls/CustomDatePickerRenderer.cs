/*
 * Colours the native date picker's background, its underline, with the picker's own text colour.
 * Only CustomDatePicker elements are changed; other date pickers keep the default look.
 */
using LorsaLio.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;
using Android.Content;
using Android.OS;
using Android.Content.Res;

namespace LorsaLio.Droid.Controls
{
    public class CustomDatePickerRenderer : DatePickerRenderer
    {
        public CustomDatePickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.DatePicker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement is CustomDatePicker element)
            {
                // BackgroundTintList needs Lollipop or later. Older versions recolour the
                // background drawable with an SrcAtop colour filter instead, which gives the same
                // tint.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                    Control.BackgroundTintList = ColorStateList.ValueOf(element.TextColor.ToAndroid());
                else
                    Control.Background.SetColorFilter(element.TextColor.ToAndroid(), PorterDuff.Mode.SrcAtop);
            }
        }
    }
}
