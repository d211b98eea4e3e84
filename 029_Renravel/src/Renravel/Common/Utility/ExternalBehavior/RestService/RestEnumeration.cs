/*
 * Holds a REST enumeration's name, underlying type name and list of value strings.
 */
using System;
using System.Collections.Generic;

namespace Renravel.Common.Utility.ExternalBehavior.RestService
{
    public class RestEnumeration
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public List<string> Values { get; set; }

        public override string ToString()
        {
            // Values are left out of this text.
            return "Name: " + Name + ", Type:" + Type;
        }
    }
}
