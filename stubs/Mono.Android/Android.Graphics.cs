// Stand-in for Mono.Android (the Android OS as the app sees it): colours, colour filters and
// drawables as values the widgets keep.
namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;

        public Color(int argb) => this.argb = argb;

        public static Color Argb(int alpha, int red, int green, int blue) =>
            new Color((alpha & 0xff) << 24 | (red & 0xff) << 16 | (green & 0xff) << 8 | (blue & 0xff));

        public static Color Transparent => new Color(0);

        public int ToArgb() => argb;
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            SrcAtop = 9
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public (Color color, PorterDuff.Mode mode)? ColorFilter { get; private set; }

        /// <summary>
        /// Only stores the colour and mode and draws nothing; ColorFilter here is that pair, not
        /// Android's ColorFilter object.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = (color, mode);
    }
}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString) => new StringUri(uriString);

        private class StringUri : Uri
        {
            private readonly string text;

            public StringUri(string text) => this.text = text;

            public override string ToString() => text;
        }
    }
}
