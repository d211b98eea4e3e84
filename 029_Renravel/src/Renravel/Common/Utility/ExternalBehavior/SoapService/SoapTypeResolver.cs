/*
 * Maps SOAP type names to C# type names.
 */
using System;
using System.Security;
using System.Web.Services.Discovery;
using System.Web.Services.Description;

namespace Renravel.Common.Utility.ExternalBehavior.SoapService
{
    public class SoapTypeResolver
    {
        /// <summary>
        /// Only "boolean" is renamed, to "bool"; any other name passes through unchanged.
        /// </summary>
        public static string Resolve(string type)
        {
            if (type == "boolean")
            {
                return "bool";
            }
            else
            {
                return type;
            }
        }

        /// <summary>
        /// Resolve("String", "boolean") keeps "String" as written, while Resolve("int", "boolean")
        /// returns "bool".
        /// </summary>
        public static string Resolve(string currentValue, string type)
        {
            if (currentValue.IsNotEmpty() && currentValue.ToLower() == "string")
            {
                return currentValue;
            }
            return Resolve(type);
        }
    }
}
