/*
 * Converts fractions of the screen into absolute sizes for the custom controls. The screen width
 * and height are read once, in the static constructor, from the IScreenSize service, and every
 * later result uses those captured values. Widths and horizontal thickness scale by screen width;
 * heights, vertical thickness and corner radius scale by screen height; font sizes scale by the
 * smaller of the two dimensions.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LorsaLio.Controls
{
    public class RelativeControlHelper
    {
        private static readonly double ScreenWidth;
        private static readonly double ScreenHeight;
        private static readonly double MaxDimension;
        private static readonly double MinDimension;
        
        /// <summary>
        /// Runs on first use of the class, so an IScreenSize implementation must be registered with
        /// DependencyService before then.
        /// </summary>
        static RelativeControlHelper()
        {
            var ScreenSizeObj = Xamarin.Forms.DependencyService.Get<IScreenSize>();
            ScreenWidth = ScreenSizeObj.Width;
            ScreenHeight = ScreenSizeObj.Height;

            MaxDimension = ScreenHeight > ScreenWidth ?
                ScreenHeight : ScreenWidth;
            MinDimension = ScreenWidth < ScreenHeight ?
                ScreenWidth : ScreenHeight;
        }

        public static double GetAbsoluteWidth(double relativeWidth)
        {
            return ScreenWidth * relativeWidth;
        }

        public static double GetAbsoluteHeight(double relativeHeight)
        {
            return ScreenHeight * relativeHeight;
        }

        public static Thickness GenerateThickness(
            double left, double top, double right, double bottom)
        {
            // Example: on a 360 by 640 screen, (0.1, 0.05, 0.1, 0.05) gives 36, 32, 36, 32.
            return new Thickness(
                (ScreenWidth * left),
                (ScreenHeight * top),
                (ScreenWidth * right),
                (ScreenHeight * bottom));
        }

        public static int GetAbsoluteCornerRadius(double relativeCornerRadius)
        {
            // Math.Round rounds halves to even here; 0.01 of a height of 640 is 6.4, giving 6.
            return (int)Math.Round(ScreenHeight * relativeCornerRadius, 0);
        }

        public static double GetAbsoluteFontSize(double standardizedFontSize)
        {
            //The font size is scaled to the smaller screen dimension
            return (4.0 / 3.0) * MinDimension / 27.0 * (standardizedFontSize / 40.0);
        }

        /// <summary>
        /// Example: with a smaller dimension of 360 the base is 547.2, so "Fraction40" and the
        /// names sharing its divisor give 13.68; a null or unknown name matches no case and returns
        /// 0.
        /// </summary>
        public static double GetValueForCustomFontSize(string customFontSize)
        {
            double screenMaxHeight = 1.52 * MinDimension;
            
            // Several names share one divisor; "Medium" and "TopGridPlusSign" give the same size
            // as "Fraction25".
            switch (customFontSize)
            {
                case "Fraction60":
                    return screenMaxHeight / 60.0;

                case "Fraction55":
                    return screenMaxHeight / 55.0;

                case "Fraction50":
                    return screenMaxHeight / 50.0;
                case "HomePageSmallLabel":
                    return screenMaxHeight / 50.0;
                case "Fraction45":
                    return screenMaxHeight / 45.0;

                case "Fraction40":
                    return screenMaxHeight / 40.0;
                case "TopGridLabel":
                    return screenMaxHeight / 40.0;
                case "NormalText":
                    return screenMaxHeight / 40.0;
                case "Small":
                    return screenMaxHeight / 40.0;

                case "Fraction35":
                    return screenMaxHeight / 35.0;

                case "Fraction30":
                    return screenMaxHeight / 30.0;
                case "HomePageLargeLabel":
                    return screenMaxHeight / 30.0;
                case "Fraction25":
                    return screenMaxHeight / 25.0;
                case "Medium":
                    return screenMaxHeight / 25.0;
                case "TopGridPlusSign":
                    return screenMaxHeight / 25.0;


                case "Fraction20":
                    return screenMaxHeight / 20.0;

                case "Fraction15":
                    return screenMaxHeight / 15.0;

                case "Fraction14":
                    return screenMaxHeight / 14.0;

                case "Fraction12":
                    return screenMaxHeight / 12.0;

                case "Fraction10":
                    return screenMaxHeight / 10.0;

                case "Large":
                    return screenMaxHeight / 10.0;
            }
            return 0;
        }
    }
}
