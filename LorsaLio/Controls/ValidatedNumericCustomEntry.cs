/*
 * A numeric-keyboard entry that rejects edits breaking its limits by putting the previous text
 * back, plus static helpers that convert between doubles and entry text. The helpers use the
 * invariant culture, and empty text stands for zero or null, so a value can be shown, edited and
 * read back without a culture-dependent separator.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace LorsaLio.Controls
{
    public class ValidatedNumericCustomEntry : CustomEntry
    { 
        /// <summary>
        /// Maximum characters before the period, or in the whole text when there is none; a '-'
        /// sign counts toward it.
        /// </summary>
        public static readonly BindableProperty PlacesBeforeDecimalProperty = BindableProperty.Create(
            propertyName: "PlacesBeforeDecimal",
            returnType: typeof(int),
            declaringType: typeof(ValidatedNumericCustomEntry),
            defaultValue: 99,
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: null,
            propertyChanged: null,
            propertyChanging: null);

        /// <summary>
        /// Maximum digits after the period; 0 forbids the period entirely.
        /// </summary>
        public static readonly BindableProperty PlacesAfterDecimalProperty = BindableProperty.Create(
            propertyName: "PlacesAfterDecimal",
            returnType: typeof(int),
            declaringType: typeof(ValidatedNumericCustomEntry),
            defaultValue: 99,
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: null,
            propertyChanged: null,
            propertyChanging: null);

        public static readonly BindableProperty PreventNegativeProperty = BindableProperty.Create(
            propertyName: "PreventNegative",
            returnType: typeof(bool),
            declaringType: typeof(ValidatedNumericCustomEntry),
            defaultValue: default(bool),
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: null,
            propertyChanged: null,
            propertyChanging: null);
        
        public int PlacesBeforeDecimal
        {
            get => (int)GetValue(PlacesBeforeDecimalProperty);
            set => SetValue(PlacesBeforeDecimalProperty, value);
        }

        public int PlacesAfterDecimal
        {
            get => (int)GetValue(PlacesAfterDecimalProperty);
            set => SetValue(PlacesAfterDecimalProperty, value);
        }

        public bool PreventNegative
        {
            get => (bool)GetValue(PreventNegativeProperty);
            set => SetValue(PreventNegativeProperty, value);
        }
        
        //==========================================================
        //== Data Conversions ======================================
        //==========================================================

        public static string GetStringForDouble(double inDouble)
        {
            // Values within 0.00001 of zero show as empty text, which GetDoubleForString reads
            // back as 0.
            if (Math.Abs(inDouble) < 0.00001)
            {
                return String.Empty;
            }

            // Uses the invariant culture, as does parsing below, so the text has the period the
            // entry validates and round-trips on any device.
            return inDouble.ToString(CultureInfo.InvariantCulture);
        }

        public static double GetDoubleForString(string inString)
        {
            if (inString == String.Empty)
            {
                return 0.0;
            }

            // Null or unparsable text gives 0, as does empty text above; AllowThousands lets
            // "1,234.5" read as 1234.5.
            if (!Double.TryParse(inString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double returnDouble))
            {
                return 0.0;
            }

            return returnDouble;
        }
        
        public static string GetStringForNullableDouble(double? inDouble, int forceDecimalPlaces = 0)
        {
            string formatString;
            // Counts 1 to 4 give a fixed number of decimals, so 2.5 with 2 becomes "2.50"; any
            // other count uses the empty format, which prints the general form "2.5".
            switch (forceDecimalPlaces)
            {
                case 1:
                    formatString = "0.0";
                    break;
                case 2:
                    formatString = "0.00";
                    break;
                case 3:
                    formatString = "0.000";
                    break;
                case 4:
                    formatString = "0.0000";
                    break;
                default:
                    formatString = string.Empty;
                    break;
            }

            if (inDouble == null)
            {
                return String.Empty;
            }

            return inDouble.Value.ToString(formatString, CultureInfo.InvariantCulture);
        }

        public static double? GetNullableDoubleForString(string inString)
        {
            if(inString == String.Empty)
            {
                return null;
            }

            // Unlike GetDoubleForString, empty, null or unparsable text gives null rather than 0,
            // so a blank entry stays distinct from a zero.
            if(!Double.TryParse(inString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double returnDouble))
            {
                return null;
            }
            return returnDouble;
        }

        //==========================================================
        //== Validation ============================================
        //==========================================================

        public ValidatedNumericCustomEntry() : base()
        {
            Keyboard = Keyboard.Numeric;
            TextChanged += ValidatedNumericCustomEntryTextChanged;
        }

        /// <summary>
        /// Checks the complete new text after each change; only the '-' sign, the periods and the
        /// lengths are checked.
        /// </summary>
        private void ValidatedNumericCustomEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            bool violation = false;

            string newvalue = e.NewTextValue;

            // A null new text is left as it is.
            if (newvalue == null)
            {
                return;
            }
            //== validate prevent negative
            if (PreventNegative)
            {
                if (newvalue.IndexOf('-') >= 0)
                {
                    violation = true;
                }
            }

            //==find a period
            int nPeriodCount = newvalue.Count(f => f == '.');
            int nPeriodAt = newvalue.IndexOf('.');

            if (nPeriodCount > 1)
            {//== more than 1 period
                violation = true;
            }
            else if (PlacesAfterDecimal == 0 && nPeriodAt > 0)
            {//== found a period with zero decimals
                violation = true;
            }
            else if ((nPeriodAt == 0) && (nPeriodCount == 1))
            {//== period can't be first character
                violation = true;
            }
            else if (nPeriodAt < 0)
            {//== no period

                // Example: with PlacesBeforeDecimal 3, "123" passes and "1234" is reverted; "-123"
                // is also reverted because the sign counts.
                if (newvalue.Length > PlacesBeforeDecimal)
                {//== too many digits without a decimal
                    violation = true;
                }
            }
            else if (nPeriodAt > 0)
            {
                // Length minus the period's index counts the period plus the decimals, hence the
                // +1: with 2 places, "12.34" gives 5-2=3 and passes, while "12.345" gives 4 and is
                // rejected.
                if (newvalue.Length - nPeriodAt > PlacesAfterDecimal + 1)
                {//== too many decimals with period
                    violation = true;
                }
                // As without a period, everything before it counts, including a '-' sign.
                else if (nPeriodAt > PlacesBeforeDecimal)
                {//== too many digits before the period
                    violation = true;
                }
            }

            if (violation)
            {
                // Setting Text raises TextChanged again with the old text, which passed before and
                // so is accepted unless the limits changed in between.
                Text = e.OldTextValue;
            }
        }

    }
}
