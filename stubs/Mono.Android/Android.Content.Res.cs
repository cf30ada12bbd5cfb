// Stand-in for Mono.Android (the Android OS as the app sees it): the app's assets (files in the
// app head's Assets folder), a phone-sized screen, and colour state lists.
using System.IO;
using Android.Util;

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        private readonly string folder;

        internal AssetManager(string folder) => this.folder = folder;

        public Stream Open(string fileName)
        {
            string path = Path.Combine(folder, fileName);
            if (!File.Exists(path))
                throw new Java.IO.FileNotFoundException(fileName);
            return File.OpenRead(path);
        }
    }

    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();

        /// <summary>A phone of 1080 x 1920 pixels at density 2.625 (about 411 x 731 dp).</summary>
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 2.625f };
    }

    public class ColorStateList : Java.Lang.Object
    {
        private ColorStateList(Android.Graphics.Color color) => DefaultColor = color.ToArgb();

        public int DefaultColor { get; }

        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color);
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Density { get; set; }
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2
    }
}
