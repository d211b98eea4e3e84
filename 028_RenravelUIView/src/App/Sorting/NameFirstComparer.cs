/*
 * Sorts strings so that the exact value "Name" comes first, ahead of every other string.
 */
using System.Collections.Generic;

namespace App.Sorting
{
    internal class NameFirstComparer : IComparer<string>
    {
        public int Compare(string o, string s)
        {
            if (o == "Name" && s == "Name")
            {
                return 0;
            }

            if (o == "Name")
            {
                return -1;
            }

            if (s == "Name")
            {
                return 1;
            }

            // Neither string is "Name", so this falls back to culture-sensitive ordering, which
            // puts null before any string.
            return string.Compare(o, s);
        }
    }
}
