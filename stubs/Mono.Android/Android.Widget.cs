// Stand-in for Mono.Android (the Android OS as the app sees it): views and widgets keep what the
// app sets on them; Toast and Snackbar print their text when shown.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int Content = 16908290;
        }
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        internal readonly List<View> Children = new List<View>();

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Id { get; set; }

        public Drawable Background { get; private set; } = new Drawable();

        public ColorStateList BackgroundTintList { get; set; }

        public Color? BackgroundColor { get; private set; }

        public TextAlignment TextAlignment { get; set; }

        /// <summary>
        /// Unlike Android, where this replaces Background with a color drawable, this stub only
        /// records the color and Background stays as it was.
        /// </summary>
        public void SetBackgroundColor(Color color) => BackgroundColor = color;

        /// <summary>There is no speaker here: the sound effect is not played.</summary>
        public void PlaySoundEffect(SoundEffects soundConstant)
        {
        }

        public T FindViewById<T>(int id) where T : View =>
            Id == id ? this as T : Children.Select(c => c.FindViewById<T>(id)).FirstOrDefault(v => v != null);
    }

    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 1,
        Top = 48,
        Bottom = 80
    }

    public enum TextAlignment
    {
        Center = 4
    }

    public enum SoundEffects
    {
        Click = 0
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 0x1,
        ClassNumber = 0x2,
        TextVariationVisiblePassword = 0x90,
        NumberFlagSigned = 0x1000,
        NumberFlagDecimal = 0x2000,
        TextFlagNoSuggestions = 0x80000
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        private string text = string.Empty;

        public TextView(Context context) : base(context)
        {
        }

        public string Text
        {
            get => text;
            set => text = value ?? string.Empty;
        }

        public GravityFlags Gravity { get; set; }

        public InputTypes InputType { get; set; } = InputTypes.ClassText;

        public int MaxLines { get; private set; }

        public float TextSize { get; private set; }

        public bool AllCaps { get; private set; }

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;

        /// <summary>
        /// The unit is ignored in this stub, which keeps the raw number, while Android converts the
        /// size by its unit and reports TextSize in pixels.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;

        public void SetAllCaps(bool allCaps) => AllCaps = allCaps;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public int SelectionStart { get; private set; }

        /// <summary>
        /// This stub keeps any index, while Android throws when the index lies outside the text.
        /// </summary>
        public void SetSelection(int index) => SelectionStart = index;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            SetAllCaps(true);
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private string text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        public void Show() => Android.StandIn.Phone.Print("[toast] " + text);

        public void Cancel()
        {
        }
    }
}

namespace Google.Android.Material.Snackbar
{
    public class Snackbar : Java.Lang.Object
    {
        /// <summary>The id of the snackbar's text view, as the app's generated Resource gives snackbar_text.</summary>
        internal const int SnackbarTextId = 2131362317;

        private readonly global::Android.Widget.TextView textView;

        private Snackbar(View anchor, string text)
        {
            View = new View(anchor.Context);
            textView = new global::Android.Widget.TextView(anchor.Context) { Id = SnackbarTextId, Text = text };
            View.Children.Add(textView);
        }

        public View View { get; }

        public static Snackbar Make(View view, string text, int duration) => new Snackbar(view, text);

        public void Show() => global::Android.StandIn.Phone.Print("[snackbar] " + textView.Text);

        public void Dismiss()
        {
        }
    }
}

namespace AndroidX.Core.Content
{
    /// <summary>
    /// Android maps the file through the provider's configured paths and throws for a file outside
    /// them; this stub just puts the absolute path after the authority.
    /// </summary>
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>A content address for the file under the provider's authority.</summary>
        public static global::Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            global::Android.Net.Uri.Parse("content://" + authority + file.AbsolutePath);
    }
}
