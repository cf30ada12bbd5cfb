/*
 * Converts button-orientation choices among the enum, its database string, a boolean bit and a
 * display label. Forward lookups index one of two dictionaries and throw KeyNotFoundException for
 * an enum value missing from it. Reverse lookups scan dictionary values, and the bit and string
 * methods pass through the enum in between.
 */
using System.Collections.Generic;
using System.Linq;

namespace HHDApp.SelectionHelpers
{
    public class ButtonOrientationEnumHelper
    {
        /// <summary>
        /// Right is false and Left is true, so GetDatabaseStringForBit(true) goes to Left and
        /// returns "Left", and GetBitForDatabaseString("Right") returns false.
        /// </summary>
        private static readonly Dictionary<ButtonOrientationEnum, bool> BoolDictionary = new Dictionary<ButtonOrientationEnum, bool>()
        {
            { ButtonOrientationEnum.Right, false },
            { ButtonOrientationEnum.Left, true }
        };

        private static readonly Dictionary<ButtonOrientationEnum, string> ButtonOrientationDictionary = new Dictionary<ButtonOrientationEnum, string>()
        {
            { ButtonOrientationEnum.Right, "Right" },
            { ButtonOrientationEnum.Left, "Left" }
        };

        public static string GetDatabaseStringForButtonOrientation(ButtonOrientationEnum buttonOrientation)
        {
            return ButtonOrientationDictionary[buttonOrientation];
        }

        public static ButtonOrientationEnum GetButtonOrientationForDatabaseString(string buttonOrientationString)
        {
            return ButtonOrientationDictionary.FirstOrDefault(x => x.Value == buttonOrientationString).Key;
        }

        public static string GetDatabaseStringForBit(bool buttonOrientationBit)
        {
            return GetDatabaseStringForButtonOrientation(GetButtonOrientationForBit(buttonOrientationBit));
        }

        public static bool GetBitForDatabaseString(string buttonOrientationDatabaseString)
        {
            return GetBitForButtonOrientation(GetButtonOrientationForDatabaseString(buttonOrientationDatabaseString));
        }

        public static ButtonOrientationEnum GetButtonOrientationForBit(bool buttonOrientationBool)
        {
            // Both bool values occur once in BoolDictionary, so this finds a key for either input;
            // a string without a match instead falls back to the enum's value 0.
            return BoolDictionary.FirstOrDefault(x => x.Value == buttonOrientationBool).Key;
        }

        public static bool GetBitForButtonOrientation(ButtonOrientationEnum buttonOrientation)
        {
            return BoolDictionary[buttonOrientation];
        }

        public static string GetHumanReadableStringForButtonOrientation(ButtonOrientationEnum buttonOrientation)
        {
            switch (buttonOrientation)
            {
                case ButtonOrientationEnum.Right:
                    return "Right";

                case ButtonOrientationEnum.Left:
                    return "Left";

                // Any value other than the two mapped members shows as "Not Selected" instead of
                // throwing, unlike the dictionary lookups above.
                default:
                    return "Not Selected";
            }
        }
    }
}
