/*
 * Static helpers that clamp integers into a range, step a parsed value up or down inside its
 * bounds, convert bytes to whole megabytes or hex text, format compact timestamps and pick the
 * larger or smaller TimeSpan.
 */
using System;
using System.Linq;
using System.Text;

namespace Utils
{
    public static class MathUtils
    {
        /// <summary>
        /// Parses and clamps first, then steps by one and clamps again, so "5" in range 0..5 with
        /// increment stays 5.
        /// </summary>
        public static int IncrementDecrementNumber(string num, int minValue, int maxVal, bool increment)
        {
            int intNum = ValidateNumber(num, minValue, maxVal);

            if (increment)
            {
                intNum = Math.Min(intNum + 1, maxVal);
            }
            else
            {
                intNum = Math.Max(intNum - 1, minValue);
            }

            return intNum;
        }

        public static long BytesToMegabytes(long bytes)
        {
            // Integer division truncates, so 1,572,864 bytes gives 1.
            return bytes / (1024*1024);
        }

        public static int ValidateNumber(string newNum, int minValue, int maxValue)
        {
            int intValue;

            // Unparsable text returns 0 as is, without clamping it to the range.
            if (!int.TryParse(newNum, out intValue))
            {
                return 0;
            }

            return ValidateNumber(intValue, minValue, maxValue);
        }

        public static int ValidateNumber(int newNum, int minValue, int maxValue)
        {
            // The minimum is applied before the maximum, so if minValue exceeds maxValue the
            // result is maxValue.
            newNum = Math.Max(newNum, minValue);
            newNum = Math.Min(newNum, maxValue);

            return newNum;
        }

        public static string GetStringedTimestamp(DateTime? value = null)
        {
            if (!value.HasValue)
                value = DateTime.Now;

            // Uses local time when no value is given, in a 24-hour format.
            return value.Value.ToString("yyyyMMdd-HHmmss");
        }

        public static string ConvertHashTable(byte[] table)
        {
            StringBuilder tempHash = new StringBuilder();

            foreach (byte b in table)
            {
                // Each byte becomes two lowercase hex digits, so an empty array gives an empty
                // string.
                tempHash.AppendFormat("{0:x2}", b);
            }

            return tempHash.ToString();
        }

        public static TimeSpan Max(TimeSpan ts1, TimeSpan ts2)
        {
            if (ts1 > ts2)
                return ts1;
            // Equal values return ts2.
            return ts2;
        }

        public static TimeSpan Min(TimeSpan ts1, TimeSpan ts2)
        {
            if (ts1 < ts2)
                return ts1;
            return ts2;
        }
    }
}
