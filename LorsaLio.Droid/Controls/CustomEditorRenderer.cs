/*
 * Sets up the native multi-line editor each time a new element is attached. Text starts at the top
 * of the box, the underline is hidden when the element asks for that, and the caret goes to the
 * end of the existing text.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Plugin.CurrentActivity;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace LorsaLio.Droid.Controls
{
    public class CustomEditorRenderer : EditorRenderer
    {
        public CustomEditorRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                // Top gravity makes text begin at the upper edge of a tall editor rather than its
                // vertical centre.
                Control.Gravity = Android.Views.GravityFlags.Top;
                if (e.NewElement is LorsaLio.Controls.CustomEditor customEditor)
                {
                    if (!customEditor.ShowLine)
                    {
                        // A transparent background removes the Android underline drawn by the
                        // default background.
                        Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
                    }
                }
                // Placing the selection at Text.Length puts the caret after any preset text.
                Control.SetSelection(Control.Text.Length);
            }
        }
    }
}
