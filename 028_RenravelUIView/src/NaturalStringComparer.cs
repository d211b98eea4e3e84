/*
 * Splits each string into runs of digits or non-digits and compares the runs pair by pair,
 * stopping at the first difference. Nulls and strings with fewer runs sort first.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Renravel.UI.View
{
    /// <summary>
    /// Orders text the way people read numbers in it: "Field 2" before "Field 10". Runs of digits compare
    /// by value, everything else without regard to case.
    /// </summary>
    public class NaturalStringComparer : IComparer<string>
    {
        private static readonly Regex Parts = new Regex(@"\d+|\D+");

        public int Compare(string x, string y)
        {
            if (x == null || y == null)
            {
                // Null sorts before any string, and two nulls are equal.
                return x == null ? (y == null ? 0 : -1) : 1;
            }

            var left = Parts.Matches(x);
            var right = Parts.Matches(y);
            for (var i = 0; i < left.Count && i < right.Count; i++)
            {
                var a = left[i].Value;
                var b = right[i].Value;
                // Digit runs compare by length after leading zeros are stripped, then ordinally.
                // For example, "007" against "10" gives lengths 1 and 2, so it sorts first, while
                // "007" and "7" are equal. A digit run against text compares as text.
                var result = char.IsDigit(a[0]) && char.IsDigit(b[0])
                    ? a.TrimStart('0').Length != b.TrimStart('0').Length
                        ? a.TrimStart('0').Length.CompareTo(b.TrimStart('0').Length)
                        : string.CompareOrdinal(a.TrimStart('0'), b.TrimStart('0'))
                    : string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
                if (result != 0)
                {
                    return result;
                }
            }

            // When all shared runs match, fewer runs sorts first, so "Field" comes before "Field
            // 2".
            return left.Count.CompareTo(right.Count);
        }
    }
}
