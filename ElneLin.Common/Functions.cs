using System;

namespace ElneLin.Common
{
    public static class Functions
    {
        public static int MinOf(int first, int second)
        {
            return first < second ? first : second;
        }

        /// <summary>
        /// Six packed BCD bytes: year in the century (2000 based), month, day, hour, minute, second.
        /// </summary>
        public static DateTime ConvertBcdDate(byte[] bcdDate)
        {
            int[] parts = new int[6];
            for (int i = 0; i < 6; i++)
            {
                parts[i] = (bcdDate[i] >> 4) * 10 + (bcdDate[i] & 0x0F);
            }

            return new DateTime(2000 + parts[0], parts[1], parts[2], parts[3], parts[4], parts[5]);
        }
    }
}
