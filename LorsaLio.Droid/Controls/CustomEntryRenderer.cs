/*
 * Restyles the native Android text field behind each Entry. The text sits at the bottom, and for a
 * CustomEntry the underline is either removed or tinted with its text colour, with keyboard
 * suggestions optionally turned off. The cursor is then moved to the end of any existing text.
 */
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using LorsaLio.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;

namespace LorsaLio.Droid.Controls
{
    public class CustomEntryRenderer : EntryRenderer
    {
        public CustomEntryRenderer(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // Every step here works on the native view, so all of it is skipped while Control is
            // null.
            if (Control != null)
            {
                // Bottom gravity keeps the text next to the underline.
                Control.Gravity = GravityFlags.Bottom;
                if (e.NewElement is LorsaLio.Controls.CustomEntry customEntry)
                {
                    // Hiding the line takes priority: a transparent background removes the
                    // underline, so no tint is applied.
                    if (!customEntry.ShowLine)
                    {
                        Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
                    } else if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop) {
                        Control.BackgroundTintList = ColorStateList.ValueOf(customEntry.TextColor.ToAndroid());
                    } else {
                        Control.Background.SetColorFilter(customEntry.TextColor.ToAndroid(), PorterDuff.Mode.SrcAtop);
                    }

                    if (!customEntry.IsTextPredictionEnabled)
                    {
                        // The visible-password variation stops keyboard suggestions on keyboards
                        // that ignore the no-suggestions flag alone.
                        Control.InputType = Android.Text.InputTypes.ClassText |
                                            Android.Text.InputTypes.TextFlagNoSuggestions |
                                            Android.Text.InputTypes.TextVariationVisiblePassword;
                    }
                }
                // Moves the cursor after the last character; for text "abc" the selection is 3, so
                // typing appends.
                Control.SetSelection(Control.Text.Length);
            }
        }
    }
}
