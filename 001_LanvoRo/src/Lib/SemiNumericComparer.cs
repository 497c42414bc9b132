using System;
using System.Collections.Generic;
using System.Globalization;

namespace LanvoRo.Lib
{
    public class SemiNumericComparer : IComparer<string>
    {
        /// <summary>
        /// Method to determin the greater string.
        /// </summary>
        /// <param name="s1">string 1</param>
        /// <param name="s2">string 2</param>
        /// <returns>0 if both string equal, 1 if string 1 is greater than string 2 or -1 if string2 is greater.</returns>
        public int Compare(string s1, string s2)
        {
            //  Determin whether the strings are numeric.
            var IsNumeric_s1 = IsNumeric(s1);
            var IsNumeric_s2 = IsNumeric(s2);

            // If both strings are numbers, convert and compare.
            if (IsNumeric_s1 && IsNumeric_s2)
            {
                var i1 = Convert.ToInt32(s1);
                var i2 = Convert.ToInt32(s2);

                if (i1 > i2)
                    return 1;
                if (i1 < i2)
                    return -1;
                return 0;
            }

            // If string 1 is numeric and string 2 is not, numeric is always less.
            if (IsNumeric_s1)
                return -1;

            // If string 2 is numeric and string 1 is not, numeric is always less.
            if (IsNumeric_s2)
                return 1;

            return string.Compare(s1, s2, true, CultureInfo.InvariantCulture);
        }

        // Method to determine if a string is a number
        public static bool IsNumeric(string value)
        {
            return int.TryParse(value, out _);
        }
    }
}
