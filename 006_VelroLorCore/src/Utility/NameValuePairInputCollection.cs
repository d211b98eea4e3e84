/*
 * A Dictionary<string, object> of named inputs that adds GetInputsXml and overrides ToString; as
 * written both return null rather than text.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace VelroLor.Core.Utility
{
    public class NameValuePairInputCollection : Dictionary<string, object>
    {
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public string GetInputsXml()
        {
            return null;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)] public override string ToString()
        {
            return null;
        }
    }
}
