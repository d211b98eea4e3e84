/*
 * Holds one schema entity: its name, target namespace, base class name and its properties as
 * SoapProperty items; ToString shows only the name.
 */
using System.Collections.Generic;

namespace Renravel.Common.Utility.ExternalBehavior.SoapService
{
    public class SoapEntity
    {
        public string Name { get; set; }
        public string TargetNamespace { get; set; }
        public string BaseClass { get; set; }

        /// <summary>
        /// Starts as an empty list, so properties can be added without a null check.
        /// </summary>
        public List<SoapProperty> SoapProperties { get; set; } = new List<SoapProperty>();

        public override string ToString()
        {
            return $"Name: {Name}";
        }
    }
}
