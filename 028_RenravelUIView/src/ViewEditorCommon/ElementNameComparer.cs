/*
 * Sorts strings so that "Name" always comes first and the rest follow String.Compare order. For
 * example, "Width", "Name", "Height" sorts to "Name", "Height", "Width".
 */
using System;
using System.Collections.Generic;

namespace Renravel.UI.View.ViewEditorCommon
{
    internal class ElementNameComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (x == "Name" && y == "Name")
            {
                return  0;
            }

            if (x == "Name")
            {
                return -1;
            }

            if (y == "Name")
            {
                return 1;
            }

            // String.Compare with two arguments is culture-sensitive and case-sensitive.
            return String.Compare(x, y);
        }
    }
}
