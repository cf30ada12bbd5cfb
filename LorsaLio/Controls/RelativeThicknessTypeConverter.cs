/*
 * Lets XAML text set RelativeThickness properties: the string is split on commas, each part is
 * parsed as an invariant-culture number, and a count of 1, 2 or 4 values picks the matching
 * RelativeThickness constructor.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LorsaLio.Controls
{
    public class RelativeThicknessTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFromInvariantString(string value)
        {
            RelativeThickness convertedThicknessObject = null;

            if(value != null)
            {
                string[] splitValues = value.Split(',');
                double[] doubleValues = new double[splitValues.Length];
                bool failToConvertToDouble = false;

                for(int i = 0; i < splitValues.Length; i++)
                {
                    // NumberStyles.Float allows spaces around each part, so "0.1, 0.2" parses; a
                    // comma used as a decimal separator would instead split the number in two.
                    if(double.TryParse(splitValues[i], NumberStyles.Float, CultureInfo.InvariantCulture, out double tempDouble))
                    {
                        doubleValues[i] = tempDouble;
                    }
                    else
                    {
                        failToConvertToDouble = true;
                    }
                }

                // Null input, any unparsable part, an empty string, or a count of 3, 5 or more
                // leaves the result null.
                if(!failToConvertToDouble)
                {
                    if(doubleValues.Length == 1)
                    {
                        convertedThicknessObject = new RelativeThickness(doubleValues[0]);
                    }
                    else if(doubleValues.Length == 2)
                    {
                        // Example: "0.05,0.02" sets left and right to 0.05 and top and bottom to
                        // 0.02.
                        convertedThicknessObject = new RelativeThickness(doubleValues[0], doubleValues[1]);
                    }
                    else if(doubleValues.Length == 4)
                    {
                        convertedThicknessObject = new RelativeThickness(
                            doubleValues[0],
                            doubleValues[1],
                            doubleValues[2],
                            doubleValues[3]);
                    }
                }
            }

            return convertedThicknessObject;
        }
    }
}
