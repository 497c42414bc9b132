using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace LanvoRo.Lib
{
    public class OrdinalStringComparer : IComparer<string>
    {
        private readonly bool _ignoreCase;

        /// <summary> Default is to ignore the case </summary>
        public OrdinalStringComparer() : this(true)
        {
        }

        /// <summary> Can set parameter </summary>
        /// <param name="ignoreCase">true to ignore the case</param>
        public OrdinalStringComparer(bool ignoreCase)
        {
            _ignoreCase = ignoreCase;
        }

        public int Compare(string x, string y)
        {
            if (x == null && y == null) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            var stringComparison = _ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;

            var splitX = Regex.Split(x.Replace(" ", string.Empty), "([0-9]+)");
            var splitY = Regex.Split(y.Replace(" ", string.Empty), "([0-9]+)");
            var result = 0;

            for (var i = 0; result == 0 && i < splitX.Length; i++)
                result = splitY.Length > i
                    ? int.TryParse(splitX[i], out int valX)
                        ? int.TryParse(splitY[i], out int valY) ? valX != valY ? valX - valY : splitX[i].Length - splitY[i].Length : 1
                        : string.Compare(splitX[i], splitY[i], stringComparison)
                    : 1;
            // Equal as far as x goes: the one with more segments, such as a trailing number, is
            // the greater.
            return result != 0 ? result : splitX.Length - splitY.Length;
        }
    }
}
