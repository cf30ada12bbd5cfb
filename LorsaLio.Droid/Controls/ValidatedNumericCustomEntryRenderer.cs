/*
 * Makes a numeric entry show the signed decimal number keyboard.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace LorsaLio.Droid.Controls
{
    public class ValidatedNumericCustomEntryRenderer : CustomEntryRenderer
    {
        public ValidatedNumericCustomEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // This runs after base.OnElementChanged so it replaces whatever input type the base
            // renderer set. Together the flags allow digits, a minus sign and a decimal point.
            Control.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagSigned | Android.Text.InputTypes.NumberFlagDecimal;
        }
    }
}
