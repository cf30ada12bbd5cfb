/*
 * Measures how wide a string will appear by adding up a fixed width for each character, after
 * converting the string to upper case so lower-case letters use the same widths as capitals.
 * GetWidthForString walks the string and asks the private lookup for each character's width. If
 * any character is missing from the table, the whole result is null. For example, "hi-" becomes
 * "HI-" and gives 4 + 2 + 3 = 9, while "a~" gives null.
 */
namespace HHDApp.Pages.SettingPage
{
    public class CharacterWidths
    {
        public static int? GetWidthForString(string stringToCheck)
        {
            // Starts at 0, so an empty string returns 0 rather than null. ToUpper on the next line
            // throws if stringToCheck is null.
            int? width = 0;
            bool unknownCharacter = false;
            string upperString = stringToCheck.ToUpper();
            for (int i = 0; i < upperString.Length; i++)
            {
                int? charWidth = GetWidthForChar(upperString[i]);
                if (charWidth == null)
                {
                    // The loop carries on after an unknown character, but its running total is
                    // thrown away at the end.
                    unknownCharacter = true;
                }
                else
                {
                    width += charWidth.Value;
                }
            }
            if (unknownCharacter)
            {
                width = null;
            }
            return width;
        }

        private static int? GetWidthForChar(char charToCheck)
        {
            // This table covers only space, '-', '+', '#', '%', the digits and A–Z. Any other
            // character falls through to null.
            switch (charToCheck)
            {
                case ' ':
                case 'I':
                    return 2;
                case '-':
                    return 3;
                case '+':
                case '0':
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                case 'A':
                case 'B':
                case 'C':
                case 'D':
                case 'E':
                case 'F':
                case 'H':
                case 'J':
                case 'K':
                case 'L':
                case 'O':
                case 'P':
                case 'R':
                case 'S':
                case 'T':
                case 'U':
                case 'V':
                case 'X':
                case 'Y':
                case 'Z':
                    return 4;
                case 'G':
                case 'N':
                    return 5;
                case '#':
                case '%':
                case 'M':
                case 'Q':
                case 'W':
                    return 6;
                default:
                    return null;
            }
        }
    }
}
