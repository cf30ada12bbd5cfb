/*
 * Reports the screen size in density-independent units by dividing raw pixels by the display
 * density.
 */
using Android.Content.Res;
using LorsaLio.Controls;

namespace LorsaLio.Droid.Controls
{
    public class ScreenSizeAndroid : IScreenSize 
    {
        /// <summary>
        /// For example, 1080 pixels at density 3 gives a width of 360.
        /// </summary>
        public double Width => Android.Content.Res.Resources.System.DisplayMetrics.WidthPixels / Android.Content.Res.Resources.System.DisplayMetrics.Density;

        public double Height => Android.Content.Res.Resources.System.DisplayMetrics.HeightPixels / Android.Content.Res.Resources.System.DisplayMetrics.Density;
    }
}
